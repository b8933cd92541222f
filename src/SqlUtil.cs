namespace Zalvalin.Basics
{
    #region using directives

    using System;
    using System.Data.Common;
    using System.Text.RegularExpressions;

    #endregion

    /// <summary>
    /// Stellt Informationen über SQL-Zeichenketten bereit
    /// (früher in *helpers.cs)
    /// </summary>
    public static class SqlUtil
    {
        #region Static methods

        public static Boolean IsNull(Object value)
        {
            if (value == null) return true;
            if (DBNull.Value.Equals(value)) return true;
            return false;
        }

        /// <summary>
        /// Liefert einen Ganzzahlen-Wert zurück
        /// </summary>
        public static int ToInt32(Object value)
        {
            // Null and DBNull give 0; other values go through Convert, which throws on text that
            // is not a number and on overflow.
            if (value == null) return 0;
            if (DBNull.Value.Equals(value)) return 0;
            return Convert.ToInt32(value);
        }

        public static Int16 ToInt16(Object value)
        {
            // Convert.ToInt16(40000) throws OverflowException.
            if (value == null) return 0;
            if (DBNull.Value.Equals(value)) return 0;
            return Convert.ToInt16(value);
        }

        /// <summary>
        /// Liefert einen Dezimal-Wert zurück
        /// </summary>
        public static decimal ToDecimal(Object value)
        {
            if (value == null) return 0;
            if (DBNull.Value.Equals(value)) return 0;
            return Convert.ToDecimal(value);
        }

        /// <summary>
        /// Liefert einen Gleitpunktzahl-Wert zurück
        /// </summary>
        public static double ToDouble(Object value)
        {
            if (value == null) return 0;
            if (DBNull.Value.Equals(value)) return 0;
            return Convert.ToDouble(value);
        }


        /// <summary>
        /// Liefert einen Text-Wert zurück
        /// </summary>
        public static string ToString(Object value)
        {
            if (value == null) return "";
            if (DBNull.Value.Equals(value)) return "";
            return value.ToString();
        }

        public static string ToString(Object value, String defaultValue)
        {
            if (value == null) return defaultValue;
            if (DBNull.Value.Equals(value)) return defaultValue;
            return value.ToString();
        }

        /// <summary>
        /// Liefert einen Datums/Zeit-Wert zurück
        /// </summary>
        public static DateTime ToDateTime(Object value)
        {
            // DateTime.MinValue stands for a missing date.
            if (value == null) return DateTime.MinValue;
            if (DBNull.Value.Equals(value)) return DateTime.MinValue;
            return Convert.ToDateTime(value);
        }

        /// <summary>
        /// Liefert einen Flag-Wert
        /// </summary>
        public static bool ToBool(Object value)
        {
            if (value == null) return false;
            if (DBNull.Value.Equals(value)) return false;
            return Convert.ToBoolean(value);
        }

        public static object ToObject(object value)
        {
            // Unlike the other helpers, this one returns null, not a default, for DBNull.
            if (DBNull.Value.Equals(value)) return null; 
            return value;
        }
        /// <summary>
        /// Liefert der Name des SQL-Servers
        /// </summary>
        /// <returns>Name des SQL-Servers</returns>
        public static string GetSqlServerName(DbConnection conn)
        {
            // SQL Server-specific; a NULL result comes back as "".
            string qry = "SELECT SERVERPROPERTY('MachineName')";
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = qry;
                return SqlUtil.ToString(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Fills where.Sql from where.Clause: a name in [ ] gets the engine's brackets, and each
        /// parameter @Key of the clause the engine's marker, PlaceHolder and key where the engine
        /// names its parameters, PlaceHolder alone where it binds by position.
        /// </summary>
        public static void RenderSql(IDataEngine engine, SqlWhereClause where)
        {
            // Only the text inside the brackets is kept; with double quotes as brackets, "[Name]"
            // becomes "\"Name\"".
            string sql = Regex.Replace(where.Clause, @"\[([^\]]*)\]",
                m => engine.LeftNameBracket + m.Groups[1].Value + engine.RightNameBracket);
            where.Sql = Regex.Replace(sql, @"@(\w+)", m =>
                !where.Exists(p => Zeichen.Eq(p.Key, m.Groups[1].Value)) ? m.Value
                : engine.PlaceHolder + (String.IsNullOrEmpty(engine.ParamNamePrefix) ? "" : m.Groups[1].Value));
        }
        #endregion
    }
}
