namespace Zalvalin.Basics
{
    #region using directives

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Column of a SqlRowReader: name and type, and from the reader's schema whether it takes
    /// DBNull and its size.
    /// </summary>
    public class SqlField
    {
        public String Name;
        public Type EditType;
        public Boolean AllowDBNull;
        public int MaxLength;

        public SqlField(String name, Type type)
        {
            Name = name;
            EditType = type;
        }
    }

    public class SqlFieldList : List<SqlField>
    {
        /// <summary>
        /// Field names are matched ignoring case, as Zeichen compares them.
        /// </summary>
        public bool Contains(String name)
        {
            return Exists(f => Zeichen.Eq(f.Name, name));
        }
    }
}
