namespace Zalvalin.Basics
{
    #region using directives

    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Text.RegularExpressions;

    #endregion

    public class SqlQuery
    {
        public String Query;
        public QryValuePairList Parameters = new QryValuePairList();

        public SqlQuery() { }
        public SqlQuery(String query) { Query = query; }

        public QryValuePair Add(String key, Object value)
        {
            return Parameters.Add(key, value);
        }

        /// <summary>
        /// Erstellt eine Query-String, die mit der Kontext-Anweisung verwendet werden kann
        /// </summary>
        public String EntityQuery
        {
            get
            {
                String result = Query;
                // Indexes follow list order. "a=@p1 AND b=@p10" with p1 and p10 gives "a={0} AND
                // b={1}". For a repeated key, every occurrence takes the first index.
                for (int i = 0; i < Parameters.Count; i++)
                {
                    // Whole names only, so @p1 leaves @p10 alone.
                    result = Regex.Replace(result,
                        "@" + Regex.Escape(Parameters[i].Key) + @"(?!\w)",
                        "{" + i + "}"
                    );
                }
                return result;
            }
        }

        /// <summary>
        /// Erstellt eine Werteliste, die sich mit der EntityQuery verwenden lässt
        /// </summary>
        public object[] EntityParameters
        {
            get
            {
                object[] result = null;
                // Resizing from null gives an array of Count elements, so no parameters yields an
                // empty array, not null.
                Array.Resize<object>(ref result, Parameters.Count);
                for (int i = 0; i < Parameters.Count; i++)
                {
                    result[i] = Parameters[i].Value;
                }
                return result;
            }
        }

        /// <summary>
        /// Clause is the query text unchanged; Sql stays null until RenderSql fills it.
        /// </summary>
        public SqlWhereClause ToWhere()
        {
            SqlWhereClause result = new SqlWhereClause();

            result.Clause = Query;
            foreach (QryValuePair para in Parameters)
            {
                result.Add(para.Key, para.Value);
            }
            return result;
        }
    }

    public class QryValuePair
    {
        public String Key;
        public Object Value;
    }

    /// <summary>
    /// Add keeps insertion order and allows duplicate keys.
    /// </summary>
    public class QryValuePairList : List<QryValuePair>
    {
        public QryValuePair Add(String key, Object value)
        {
            QryValuePair qv = new QryValuePair();
            qv.Key = key;
            qv.Value = value;
            Add(qv);
            return qv;
        }
    }

    /// <summary>
    /// Clause of a query with its parameters (written @Key); Sql is the clause as an engine's
    /// RenderSql writes it.
    /// </summary>
    public class SqlWhereClause : QryValuePairList
    {
        public String Clause;
        public String Sql;
    }
}
