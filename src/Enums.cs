using System;

namespace Zalvalin.Basics
{
	public enum CalendarScale { GREGORIAN }

	[Flags]
	public enum Bundesland
	{
		NordrheinWestfalen = 1,
		BadenWuerttemberg = 2,
		Bayern = 4,
		/// <summary>
		/// Zero means no bits set; HasFlag(Alle) is true for every value.
		/// </summary>
		Alle = 0,
		Nrw = NordrheinWestfalen,
		BW = BadenWuerttemberg,
		BY = Bayern,
	}

    /// <summary>
    /// Enumeration of the Database vendor implementations supported by the data layer
    /// </summary>
    public enum DatabaseVendor
    {
        /// <summary>
        /// Microsoft SQL Server
        /// </summary>
        SqlServer,
        /// <summary>
        /// System.Data.SQLite
        /// </summary>
        SQLite,
        /// <summary>
        /// Oracle database 
        /// </summary>
        Oracle,
        /// <summary>
        /// MySQL.Data implementation 
        /// </summary>
        MySQL,
        /// <summary>
        /// System.Data.Npgsql 
        /// </summary>
        Postgres,
        /// <summary>
        /// System.Data.Odbc 
        /// </summary>
        Odbc,
        /// <summary>
        /// Do not filter by Database vendor 
        /// </summary>
        All = -1,
    }

    public enum MissingFieldAction
    {
        /// <summary>
        /// Missing field causes a parse error
        /// </summary>
        /// <remarks>
        /// Upon encountering this enumeration value in ImportColumn objects the Import function will flag an error indicating that the CSV column name could not be found.
        /// </remarks>
        ParseError = 0,

        /// <summary>
        /// Field is required but missing
        /// </summary>
        /// <remarks>
        /// When encountering a missing static field define, this property may safe the import from failure. String.Empty will be assigned automatially.
        /// </remarks>
        ReplaceByEmpty = 1,

        /// <summary>
        /// Missing fields are handled as DBNull
        /// </summary>
        ReplaceByNull = 2
    }

    /// <summary>
    /// Possible actions to take when the parser encounters a parse error
    /// </summary>
    public enum ParseErrorAction
    {
        RaiseEvent = 0,
        AdvanceToNextLine,
        ThrowException
    }

    public enum SearchType
    {
        Single,
        Area,
    }

    /// <summary>
    /// Debug shares its value with Warning, so the two cannot be told apart; ToString returns one
    /// name for both.
    /// </summary>
    public enum ReportLevel
    {
        Failure = 1,
        Info = 2,
        Warning = 3,
        Debug = Warning,
    }

    public enum WaitMode
    {
        None,
        WatchCursor,
    }

    public enum TransactionLevel
    {
        NoTransaction = 0,
        WithTransaction = 1
    }

    public enum StartsWithMode
    {
        Standard = 0,
        IgnoreWhiteSpaces = 1
    }

    /// <summary>
    /// Specifies what action to take when trimming a value.
    /// </summary>
    [Flags]
    public enum ValueTrimmingOptions
    {
        /// <summary>
        /// No trimming 
        /// </summary>
        None = 0,
        /// <summary>
        /// Whitespace in values that are not enclosed in quotation marks should be trimmed.
        /// </summary>
        UnquotedOnly = 1,
        /// <summary>
        /// Whitespace in values surrounded by quotation marks should be trimmed.
        /// </summary>
        QuotedOnly = 2,
        /// <summary>
        /// Whitespace should be trimmed from all values.
        /// </summary>
        All = UnquotedOnly | QuotedOnly
    }
}
