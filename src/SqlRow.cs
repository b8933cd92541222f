/*
 * Holds database query results in memory. SqlRow is an object list that keeps one record's values
 * in column order, with a case-insensitive map from field name to position for lookups by name.
 * SqlRowReader is a list of such rows plus the field definitions and a cursor that is used like a
 * data reader. It fills itself from a DbDataReader, a command, DataRows or a DataTable, building
 * one SqlRow per record, and can turn the rows back into a DataSet. SqlRowFormatList holds a
 * column width per field name and a rounding digit count, which the ToString and GetFields
 * overloads use to print rows as fixed-width text, and its name lookups, like SqlRow's, go through
 * SqlRowComparer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Zalvalin.Basics
{
    /// <summary>
    /// Values live in the list in column order, and _Names only maps each name to a position, so
    /// access by index and access by name read and write the same storage.
    /// </summary>
    public class SqlRow : List<object>
    {
        static char[] trimEndCharacters = { ' ' };

        [IgnoreDataMember, XmlIgnore]
        private SortedList<string, Int32> _Names = new SortedList<string, int>(new SqlRowComparer());

        public SqlRow()
        {
        }
        /// <summary>
        /// Reads the reader's current record, so the caller must already have called Read. With
        /// fastMode no names are recorded, so only index access works: the name getter throws,
        /// ContainsKey gives false and IsNullSilent gives true.
        /// </summary>
        public SqlRow(DbDataReader reader, Boolean fastMode = false)
            : this()
        {
            for (int c = 0; c <= reader.FieldCount - 1; c++)
            {
                object v;
                // A FormatException while reading a column stores null in its place, so positions
                // stay aligned with the reader's ordinals.
                try
                {
                    v = reader[c];
                }
                catch (FormatException)
                {
                    // MS Sql Express auf 'deutsch' beherrscht den nchar nicht
                    v = null;
                }

                // Strings longer than one character lose trailing spaces, as padded char columns
                // deliver them; one that was all spaces becomes a single space rather than empty,
                // e.g. 'ab  ' gives 'ab' and '   ' gives ' '. One-character strings are kept
                // unchanged.
                if (v != null && v is string)
                {
                    if (((string)v).Length > 1)
                    {
                        v = ((string)v).TrimEnd(trimEndCharacters);
                        if (((string)v).Length == 0)
                        {
                            v = " ";
                        }
                    }
                }
                base.Add(v);

                if (!fastMode)
                {
                    string name = reader.GetName(c);
                    // With duplicate column names the value is still stored, but the name keeps
                    // pointing at the first such column, so the later one is reachable only by
                    // index.
                    if (!_Names.ContainsKey(name))
                    {
                        _Names.Add(name, Count - 1);
                    }
                }
            }
        }
        /// <summary>
        /// Copies a DataRow in its table's column order and keeps the cell values as they are,
        /// including DBNull.
        /// </summary>
        public SqlRow(System.Data.DataRow dr)
            : this()
        {
            for (int c = 0; c <= dr.Table.Columns.Count - 1; c++)
            {
                this.Add(dr.Table.Columns[c].ColumnName, dr[c]);
            }
        }
        /// <summary>
        /// Builds a record in which every listed field holds DBNull.Value.
        /// </summary>
        public SqlRow(SqlFieldList felderNamen)
            : this()
        {
            foreach (SqlField sqlfeld in felderNamen)
            {
                this.Add(sqlfeld.Name, DBNull.Value);
            }
        }
        /// <summary>
        /// Field names in comparer order, not in the column order of the values.
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public IList<String> Keys
        {
            get
            {
                return _Names.Keys;
            }
        }
        /// <summary>
        /// The value is always appended, even when the name is already present; in that case
        /// lookups still resolve to the earlier position and the new value is reachable only by
        /// index.
        /// </summary>
        public void Add(String key, object value)
        {
            base.Add(value);
            if (!_Names.ContainsKey(key))
            {
                _Names.Add(key, Count - 1);
            }
        }
        /// <summary>
        /// Reading an unknown name throws KeyNotFoundException from the SortedList, while writing
        /// one appends a new field at the end.
        /// </summary>
        public object this[string name]
        {
            get
            {
                return base[_Names[name]];
            }
            set
            {
                if (_Names.ContainsKey(name))
                    base[_Names[name]] = value;
                else
                    this.Add(name, value);
            }
        }
        public Boolean ContainsKey(string name)
        {
            return _Names.ContainsKey(name);
        }
        /// <summary>
        /// Throws for an unknown name rather than returning -1.
        /// </summary>
        public int IndexOfKey(string name)
        {
            return _Names[name];
        }

        public string GetString(string field)
        {
            return GetString(_Names[field]);
        }
        /// <summary>
        /// Non-string values become text through ToString, so numbers and dates follow the current
        /// culture; null and DBNull both give null.
        /// </summary>
        public string GetString(int index)
        {
            var o = base[index];
            if (o is string)
                return (string)o;
            if (o == null || o == DBNull.Value)
                return null;
            return o.ToString();
        }
        /// <summary>
        /// The typed getters share one pattern: the exact type is returned unboxed, null or DBNull
        /// give the type's default, and anything else goes through Convert, which can throw, e.g.
        /// OverflowException for the string '300' here.
        /// </summary>
        public byte GetByte(string feld)
        {
            var o = this[feld];
            if (o is byte)
                return (byte)o;
            if (o == null || o == DBNull.Value)
                return 0;

            return Convert.ToByte(o);
        }
        public Boolean GetBoolean(string feld)
        {
            var o = this[feld];
            if (o is Boolean)
                return (Boolean)o;
            if (o == null || o == DBNull.Value)
                return false;

            return Convert.ToBoolean(o);
        }
        public int GetInt32(string feld)
        {
            var o = this[feld];
            if (o is int)
                return (int)o;
            if (o == null || o == DBNull.Value)
                return 0;

            return Convert.ToInt32(o);
        }
        public Int16 GetInt16(string feld)
        {
            var o = this[feld];
            if (o is Int16)
                return (Int16)o;
            if (o == null || o == DBNull.Value)
                return 0;

            return Convert.ToInt16(o);
        }
        public decimal GetDecimal(string feld)
        {
            var o = this[feld];
            if (o is decimal)
                return (decimal)o;
            if (o == null || o == DBNull.Value)
                return 0;

            return Convert.ToDecimal(o);
        }
        public double GetDouble(string feld)
        {
            var o = this[feld];
            if (o is double || o is float)
                return Convert.ToDouble(o);
            if (o == null || o == DBNull.Value)
                return 0d;

            return Convert.ToDouble(o);
        }
        public float GetFloat(string feld)
        {
            // intern als Double speichern
            return (float)this.GetDouble(feld);
        }
        /// <summary>
        /// Returns null rather than a default date for a missing value; a string is parsed by
        /// Convert.ToDateTime under the current culture.
        /// </summary>
        public Nullable<DateTime> GetDateTime(string field)
        {
            var o = this[field];
            if (o is DateTime)
                return (DateTime)o;
            if (o == null || o == DBNull.Value)
                return null;
            // Whitespace-only strings count as no date, as in the overload below.
            if (o is string && string.IsNullOrWhiteSpace((string)o))
                return null;

            return Convert.ToDateTime(o);
        }
        /// <summary>
        /// A string value must match format exactly under the invariant culture, e.g. format
        /// 'yyyyMMdd' needs eight digits with no separators; non-string values still go through
        /// Convert.
        /// </summary>
        public Nullable<DateTime> GetDateTime(string field, string format)
        {
            var o = this[field];
            if (o is DateTime)
                return (DateTime)o;
            if (o == null || o == DBNull.Value)
                return null;

            if (o is string)
            {
                if (string.IsNullOrWhiteSpace((string)o))
                    return null;

                return DateTime.ParseExact((string)o, format, CultureInfo.InvariantCulture);
            }
            return Convert.ToDateTime(o);
        }
        /// <summary>
        /// Throws for an unknown field; IsNullSilent below is the variant that tolerates one.
        /// </summary>
        public Boolean IsNull(string field)
        {
            var o = this[field];
            return (o == null || DBNull.Value.Equals(o));
        }
        public Boolean IsNullSilent(string field)
        {
            // falls kein Feld free ist, dies ebenso annehmen wie bei Null-Feld
            if (!this.ContainsKey(field))
                return true;

            return this.IsNull(field);
        }
        /// <summary>
        /// Joins the field names in comparer order, e.g. fields Name and Id joined with ', ' give
        /// 'Id, Name'.
        /// </summary>
        public string GetFields(string separator)
        {
            string ret = "";
            int c = 0;
            foreach (string key in _Names.Keys)
            {
                if (c > 0)
                {
                    ret += separator;
                }
                ret += key;
                c++;
            }
            return ret;
        }
        /// <summary>
        /// Builds a header line. Each name is cut or right-padded to its width in format and the
        /// names are joined by single spaces, in the same order ToString(SqlRowFormatList) prints
        /// values, so header and columns line up. E.g. width 3 turns 'Name' into 'Nam', and width 6
        /// turns 'Id' into 'Id    '. A name missing from format throws.
        /// </summary>
        public string GetFields(SqlRowFormatList format)
        {
            string ret = "";
            int c = 0;
            foreach (string key in _Names.Keys)
            {
                if (c > 0)
                {
                    ret += " ";
                }
                var max = format[key];
                if (key.Length >= max)
                {
                    ret += key.Substring(0, max);
                }
                else
                {
                    ret += key.PadRight(max);
                }
                c++;
            }
            return ret;
        }
        /// <summary>
        /// Maps null to DBNull.Value, e.g. for a command parameter; DBNull and all other values
        /// pass through unchanged.
        /// </summary>
        public object ToSqlValue(string field)
        {
            object val = this[field];
            if (val == null)
            {
                return DBNull.Value;
            }
            return val;
        }
        /// <summary>
        /// Replaces DBNull.Value with null in place, the reverse of ToSqlValue, and returns the
        /// same instance so calls can be chained.
        /// </summary>
        public SqlRow ToNull()
        {
            for (int c = 0; c < Count; c++)
            {
                if (base[c] == System.DBNull.Value)
                    base[c] = null;
            }
            return this;
        }
        /// <summary>
        /// Prints name=value pairs in comparer order; null and DBNull both print as empty text.
        /// </summary>
        public override string ToString()
        {
            String ret = "";
            var c = 0;
            foreach (string key in _Names.Keys)
            {
                if (c > 0)
                {
                    ret += ", ";
                }
                ret += key + "=" + Convert.ToString(this[key]);
                c++;
            }
            return ret;
        }
        /// <summary>
        /// Prints values only, without names, in the same comparer order as the header from
        /// GetFields(string).
        /// </summary>
        public string ToString(string separator)
        {
            string ret = "";
            int c = 0;
            foreach (string key in _Names.Keys)
            {
                if (c > 0)
                {
                    ret += separator;
                }
                // Convert.ToString, as in ToString() above, gives "" for a null field.
                ret += Convert.ToString(this[key]);
                c++;
            }
            return ret;
        }
        /// <summary>
        /// Classifies a value for ToString(SqlRowFormatList): decimals and doubles are rounded, and
        /// all three numeric kinds are right-aligned.
        /// </summary>
        enum FieldType
        {
            Int, Decimal, Double, Else
        }
        public string ToString(SqlRowFormatList format)
        {
            int c = 0;
            string ret = "";
            foreach (string key in _Names.Keys)
            {
                FieldType type = FieldType.Else;
                // Only exact decimal, int and double count as numeric; float, long, short and
                // every other type fall to Else and print left-aligned without rounding.
                if (typeof(decimal).IsInstanceOfType(this[key]))
                {
                    type = FieldType.Decimal;
                }
                else if (typeof(int).IsInstanceOfType(this[key]))
                {
                    type = FieldType.Int;
                }
                else if (typeof(double).IsInstanceOfType(this[key]))
                {
                    type = FieldType.Double;
                }
                if (c > 0)
                {
                    ret += " ";
                }

                string strVal = null;
                if (type == FieldType.Decimal || type == FieldType.Double)
                {
                    // Rounds to format.RoundDigits and formats with the N specifier, e.g.
                    // RoundDigits 2 gives 'N02', so 3.14159 becomes '3.14' with the current
                    // culture's decimal and group separators. Math.Round on a decimal rounds half
                    // to even, so 2.125 becomes 2.12. A double that does not fit a decimal, such
                    // as NaN, throws OverflowException.
                    strVal = Math.Round(Convert.ToDecimal(this[key]), format.RoundDigits).ToString("N0" + format.RoundDigits);
                }
                else
                {
                    strVal = Convert.ToString(this[key]);
                }

                // Values wider than their column are cut from the right, e.g. width 4 turns
                // '12345' into '1234'; shorter numbers are right-aligned and other values
                // left-aligned.
                if (format[key] < strVal.Length)
                {
                    ret += strVal.Substring(0, format[key]);
                }
                else if (type == FieldType.Decimal || type == FieldType.Double || type == FieldType.Int)
                {
                    ret += strVal.PadLeft(format[key]);
                }
                else
                {
                    ret += strVal.PadRight(format[key]);
                }
                c++;
            }
            return ret;
        }
        /// <summary>
        /// Builds a new row by adding each named field again. The copy therefore holds its values
        /// in name order rather than column order, with one value per name, and a row read in
        /// fastMode clones to an empty row. Reference-type values are shared, not duplicated.
        /// </summary>
        public SqlRow Clone()
        {
            SqlRow dr = new SqlRow();
            foreach (var e in _Names) // kv
            {
                dr.Add(e.Key, base[e.Value]);
            }
            return dr;
        }
    }

    /// <summary>
    /// Buffers all rows up front. Read, CurrentRow, the string indexer and GetValue then walk them
    /// through _currentRow like a data reader, while Fields, also exposed as Columns, describes the
    /// columns.
    /// </summary>
    public class SqlRowReader : List<SqlRow>, IDisposable
    {
        private SqlFieldList _fields = new SqlFieldList();
        public SqlFieldList Fields { get { return _fields; } }
        public SqlFieldList Columns { get { return _fields; } }

        /// <summary>
        /// The value -1 means before the first row, so Read must be called before CurrentRow, the
        /// indexer or GetValue, or they throw ArgumentOutOfRangeException.
        /// </summary>
        private int _currentRow = -1;

        /// <summary>
        /// Passed to each SqlRow built in AddReader; the command constructors leave it false.
        /// </summary>
        public Boolean FastMode = false;

        public SqlRowReader()
        {
        }

        /// <summary>
        /// Reads every record, and AddReader's using block disposes the reader afterwards.
        /// </summary>
        public SqlRowReader(DbDataReader reader, bool fastMode = false)
        {
            this.FastMode = fastMode;
            this.AddReader(reader);
        }

        /// <summary>
        /// Executes the command at once and buffers all its rows, so the command's connection must
        /// already be open.
        /// </summary>
        public SqlRowReader(System.Data.SqlClient.SqlCommand cmd)
        {
            using (var reader = cmd.ExecuteReader())
            {
                this.AddReader(reader);
            }
        }

        public SqlRowReader(System.Data.Common.DbCommand cmd)
        {
            using (var reader = cmd.ExecuteReader())
            {
                this.AddReader(reader);
            }
        }

        /// <summary>
        /// Field definitions come from the first row's table; with an empty array the reader has no
        /// fields.
        /// </summary>
        public SqlRowReader(System.Data.DataRow[] datarows)
        {
            if (datarows.Length != 0)
                this.AssignTableColumns(datarows[0].Table);
            this.AddDataRows(datarows);
        }

        /// <summary>
        /// Unlike AddReader, only each column's name and .NET type are taken over, with no
        /// nullability or size information.
        /// </summary>
        public SqlRowReader(System.Data.DataTable dataTable)
        {
            this.Columns.Clear();
            this.Clear();
            // Felddefinitionen holen
            foreach (System.Data.DataColumn column in dataTable.Columns)
            {
                this.Columns.Add(new SqlField(column.ColumnName, column.DataType));
            }
            // alle Daten übernehmen
            foreach (System.Data.DataRow row in dataTable.Rows)
            {
                this.Add(new SqlRow(row));
            }
        }

        /// <summary>
        /// Datensätze aus einem Reader einlesen (Feldnamen und Typen werden uebernommen).
        /// </summary>
        /// <param name="reader"></param>
        public void AddReader(DbDataReader reader)
        {
            // https://social.msdn.microsoft.com/Forums/sqlserver/en-US/0ef59270-c94a-41f0-9fcd-7fa0b0498303/how-to-get-formatted-data-from-sqldatareader?forum=adodotnetdataprovider
            // https://msdn.microsoft.com/de-de/library/system.data.sqlclient.sqldatareader.getschematable(v=vs.110).aspx
            // https://msdn.microsoft.com/de-de/library/system.windows.forms.datagridviewcolumn.valuetype(v=vs.110).aspx

            using (reader)
            {
                // Schema data is optional: if GetSchemaTable returns null or throws, the exception
                // is swallowed and schema stays null, so fields get only name and type.
                DataTable schema = null;
                int allowDBNullIndex = 0;
                int columnSizeIndex = 0;
                int columnNameIndex = 0;

                try
                {
                    schema = reader.GetSchemaTable();
                    columnNameIndex = schema.Columns["ColumnName"].Ordinal;
                    allowDBNullIndex = schema.Columns["AllowDBNull"].Ordinal;
                    columnSizeIndex = schema.Columns["ColumnSize"].Ordinal;
                }
                catch (Exception)
                {
                }

                // The field list is replaced on every call while rows are appended, so a second
                // AddReader keeps earlier rows but describes only the last result's columns.
                _fields = new SqlFieldList();

                for (int i = 0; i <= reader.FieldCount - 1; i++)
                {
                    // Uses the provider-specific type rather than the plain .NET type.
                    SqlField sqlfeld = new SqlField(reader.GetName(i), reader.GetProviderSpecificFieldType(i));
                    if (schema != null)
                    {
                        // Schema rows are matched by column name with ordinal string equality,
                        // taking the first match.
                        for (int s = 0; s <= schema.Rows.Count - 1; s++)
                        {
                            if (Convert.ToString(schema.Rows[s][columnNameIndex]) == sqlfeld.Name)
                            {
                                sqlfeld.AllowDBNull = Convert.ToBoolean(schema.Rows[s][allowDBNullIndex]);
                                sqlfeld.MaxLength = Convert.ToInt32(schema.Rows[s][columnSizeIndex]);
                                break;
                            }
                        }
                    }
                    _fields.Add(sqlfeld);
                }
                while (reader.Read())
                {
                    this.Add(new SqlRow(reader, FastMode));
                }
            }
        }

        public void AddReader(System.Data.SqlClient.SqlDataReader reader)
        {
            this.AddReader((DbDataReader)reader);
        }

        /// <summary>
        /// HINWEIS: Namen und Felddefinitionen werden NICHT übernommen. Verwendung von AssignTableColumns()
        /// </summary>
        /// <param name="dr"></param>
        public void AddDataRows(System.Data.DataRow[] dr)
        {
            for (int c = 0; c <= dr.Length - 1; c++)
            {
                this.Add(new SqlRow(dr[c]));
            }
        }

        /// <summary>
        /// Clears both rows and fields before copying the column definitions, so it must run before
        /// AddDataRows, as the DataRow[] constructor does.
        /// </summary>
        private void AssignTableColumns(System.Data.DataTable dataTable)
        {
            if (dataTable == null)
                return;

            this.Columns.Clear();
            this.Clear();
            // Felddefinitionen holen
            foreach (System.Data.DataColumn column in dataTable.Columns)
            {
                this.Columns.Add(new SqlField(column.ColumnName, column.DataType));
            }
        }

        public SqlRow CurrentRow
        {
            get
            {
                return base[_currentRow];
            }
        }

        /// <summary>
        /// Returns false once the last row has been passed and leaves the cursor on that last row;
        /// Reset starts over.
        /// </summary>
        public bool Read()
        {
            if (_currentRow < Count - 1)
            {
                _currentRow++;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Name access on the current row with SqlRow's rules: an unknown name throws on read and
        /// appends a field on write.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                SqlRow dr = base[_currentRow];
                return dr[fieldName];
            }
            set
            {
                SqlRow dr = base[_currentRow];
                dr[fieldName] = value;
            }
        }

        public int FieldCount
        {
            get
            {
                return _fields.Count;
            }
        }

        public string GetName(int i)
        {
            return _fields[i].Name;
        }

        /// <summary>
        /// Positional access into the current row; for rows from AddReader the positions match the
        /// reader's ordinals and Fields.
        /// </summary>
        public object GetValue(int i)
        {
            return base[_currentRow][i];
        }

        public void Reset()
        {
            _currentRow = -1;
        }

        /// <summary>
        /// Drops the buffered rows but keeps Fields and leaves the cursor where it was, so Reset is
        /// needed before reading rows added later.
        /// </summary>
        public void Close()
        {
            this.Clear();
        }

        /// <summary>
        /// Builds a one-table DataSet, with the table named 'Data' by default and one column per
        /// field. Values are copied by position, so every row needs at least as many values as
        /// there are fields.
        /// </summary>
        public DataSet GetDataSet(String tableName = null)
        {
            if( tableName == null )
                tableName = "Data";
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add(tableName);

            for (int c = 0; c <= _fields.Count - 1; c++)
            {
                dt.Columns.Add(_fields[c].Name, _fields[c].EditType);
            }

            foreach (SqlRow dr in this)
            {
                System.Data.DataRow row = dt.NewRow();
                for (int c = 0; c <= _fields.Count - 1; c++)
                {
                    row[c] = dr[c];
                }
                dt.Rows.Add(row);
            }

            return ds;
        }

        /// <summary>
        /// Numbers rows from 1 and ends each line with CRLF; an empty reader gives the base object
        /// text.
        /// </summary>
        public override string ToString()
        {
            if (this.Count == 0)
            {
                return base.ToString();
            }
            string ret = "";
            int c = 0;
            foreach (SqlRow row in this)
            {
                c++;
                ret += c.ToString() + ": " + row.ToString() + "\r\n";
            }
            return ret;
        }

        /// <summary>
        /// Prints a header from the first row's names, then every row, with widths and rounding
        /// taken from format; an empty reader gives an empty string.
        /// </summary>
        public string ToString(SqlRowFormatList format)
        {
            string ret = "";
            if (this.Count == 0)
            {
                return "";
            }
            SqlRow dr = this[0];
            ret = dr.GetFields(format);
            ret += "\r\n";
            int c = 0;
            foreach (SqlRow row in this)
            {
                c++;
                ret += row.ToString(format) + "\r\n";
            }
            return ret;
        }
        public string ToString(SqlRowFormatList format, int fixedColumnLength)
        {
            string ret = "";
            if (this.Count == 0)
            {
                return "";
            }
            SqlRow dr = this[0];
            ret = dr.GetFields(format);
            ret += "\r\n";
            int c = 0;
            foreach (SqlRow row in this)
            {
                c++;
                // Each row line is left-padded with dots to fixedColumnLength characters; longer
                // lines stay unchanged, and the header is not padded.
                ret += row.ToString(format).PadLeft(fixedColumnLength, '.') + "\r\n";
            }
            return ret;
        }

        /// <summary>
        /// The implicit conversions execute the command or read out the reader at once, and the
        /// source reader is disposed afterwards.
        /// </summary>
        public static implicit operator SqlRowReader(System.Data.SqlClient.SqlCommand cmd)
        {
            return new SqlRowReader(cmd);
        }
        public static implicit operator SqlRowReader(System.Data.SqlClient.SqlDataReader sqlreader)
        {
            return new SqlRowReader(sqlreader);
        }
        public static implicit operator SqlRowReader(System.Data.Common.DbDataReader sqlreader)
        {
            return new SqlRowReader(sqlreader);
        }
        /// <summary>
        /// Checks if field name exists
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns>true if field exists</returns>
        public bool Contains(string columnName)
        {
            return this.Fields.Contains(columnName);
        }
        #region IDisposable Members

        public void Dispose()
        {

        }

        #endregion
    }

    /// <summary>
    /// Column widths per field name, plus the number of decimal places used when decimal and double
    /// values are printed.
    /// </summary>
    public class SqlRowFormatList : SortedList<String, int>
    {
        public int RoundDigits = 0;

        public SqlRowFormatList()
            : base(new SqlRowComparer())
        {
        }

        /// <summary>
        /// Widths start at each name's length from the first row, so values wider than their name
        /// are cut unless a width is raised, e.g. field 'Id' gets width 2 and 12345 prints as '12'.
        /// </summary>
        public SqlRowFormatList(SqlRowReader rows)
            : base(new SqlRowComparer())
        {
            if (rows.Count > 0)
            {
                GetFormat(rows[0]);
            }
        }

        /// <summary>
        /// SortedList.Add throws ArgumentException for a name already present, so this can fill
        /// only a list that lacks these names, e.g. a new one.
        /// </summary>
        public void GetFormat(SqlRow z)
        {
            foreach (string s in z.Keys)
            {
                Add(s, s.Length);
            }
        }
    }

    /// <summary>
    /// Orders field names ignoring case under the current culture, as Zeichen and MembersList
    /// compare names.
    /// </summary>
    public class SqlRowComparer : IComparer<String>
    {
        /// <summary>
        /// Names that differ only in case, like 'id' and 'ID', compare equal, which makes them a
        /// single key in _Names and in SqlRowFormatList.
        /// </summary>
        public int Compare(String x, String y)
        {
            return String.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
