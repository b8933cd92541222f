namespace Zalvalin.Basics
{
    #region using directives

    using System;
    using System.Globalization;
    using System.Xml.Serialization;
    using System.Text;

    #endregion

    /// <summary>
    /// Stellt Zahlen-Formatierungen bereit
    /// </summary>
    public static class NumberUtil
    {
        /// <summary>
        /// Formats as currency ("c") with the named culture's symbol and separators; an unknown
        /// culture name throws CultureNotFoundException.
        /// </summary>
        public static string ToLocale(decimal number, string locale = "de")
        {
            CultureInfo ci = new CultureInfo(locale);
            return number.ToString("c", ci);
        }

        /// <summary>
        /// Formatiert die Nummer nach Ländereinstellungen und Format-Muster
        /// </summary>
        /// <param name="number">Zahl, die zu einer Zeichenkette formatiert werden soll</param>
        /// <param name="cInfo">Ländereinstellung für die Formatierung</param>
        /// <param name="format">Format-Muster, Default="N"</param>
        /// <param name="defaultIfNull">Ersatzwert, wenn Eingabe null ist.</param>
        /// <returns>Legt die formatierte Zeichenkette</returns>
        public static string ToString(
            decimal? number, CultureInfo cInfo = null, 
            string format = "N", string defaultIfNull = null)
        {
            // A null number returns defaultIfNull, which is itself null unless given.
            if (number == null) return defaultIfNull;
            // Without a culture, the current thread's culture decides separators.
            if (cInfo == null) cInfo = CultureInfo.CurrentCulture;
            return number.Value.ToString(format, cInfo);
        }

        /// <summary>
        /// Wandelt eine Byte- in eine Hexa-Kette.
        /// </summary>
        public static string ToHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Two lowercase digits per byte, so {0x0A, 0xFF} gives "0aff"; a null array
                // throws.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }


    }
}
