namespace Zalvalin.Basics
{
    #region using directives

    using System;
    using System.Security.Cryptography;  // For MD5CryptoServiceProvider  
    using System.Text;                   // For UTF8Encoding  
    using System.IO;                     // For FileStream 

    #endregion

    /// <summary>
    /// Stellt die Passwort-Verschlüsselung bereit.
    /// </summary>
    public class Md5Encoder
    {
        /// <summary>
        /// Base64 of the MD5 of the UTF-8 bytes: 16 hash bytes give 24 characters ending in "==". A
        /// null phrase throws in GetBytes.
        /// </summary>
        public static String Encode(String phrase)
        {
            UTF8Encoding encoder = new UTF8Encoding();
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] hashedBytes = md5.ComputeHash(encoder.GetBytes(phrase));         //Berechnung der MD5-Daten
            return Convert.ToBase64String(hashedBytes);
        }

        /// <summary>
        /// Erstellt einen MD5-Hash Wert eines Byte-Arrays.
        /// </summary>
        public static byte[] GetCheckSum(Byte[] bytes)
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                return md5.ComputeHash(bytes);                
            }        
        }
        /// <summary>
        /// Erstellt einen MD5-Hash Wert eines Byte-Arrays als Hexadecimal-Zeichenkette.
        /// </summary>
        public static string GetCheckSumHex(Byte[] bytes)
        {
            // 16 bytes give 32 lowercase hex characters.
            return NumberUtil.ToHex(GetCheckSum(bytes));
        }
        /// <summary>
        /// Erstellt einen MD5-Hash Wert einer Zeichenkette.
        /// </summary>
        public static byte[] GetTextCheckSum(string text)
        {
            // Gives the same hash as GetCheckSum(Encoding.UTF8.GetBytes(text)); the stream does
            // not change the result.
            using (MemoryStream mem = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                using (MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    return md5.ComputeHash(mem);
                }
            }
        }
        /// <summary>
        /// Erstellt einen MD5-Hash Wert einer Zeichenkette als Hexadecimal-Zeichenkette.
        /// </summary>
        public static string GetTextCheckSumHexa(string text)
        {
            // Same 32-character lowercase form as GetCheckSumHex.
            return NumberUtil.ToHex(GetTextCheckSum(text));
        }
        /// <summary>
        /// Erstellt einen MD5-Hash Wert einer Datei.
        /// </summary>
        public static byte[] GetCheckSum(string fileName)
        {
            // Opens read-only and hashes while streaming, so large files are not loaded whole; a
            // missing file throws.
            using (FileStream fs = File.OpenRead(fileName))
            {
                using (MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    return md5.ComputeHash(fs);
                }
            }
        }
        /// <summary>
        /// Erstellt einen MD5-Hash Wert einer Datei als Hexadecimal-Zeichenkette.
        /// </summary>
        public static string GetCheckSumHexa(string fileName)
        {
            return NumberUtil.ToHex(GetCheckSum(fileName));
        }

    }
}
