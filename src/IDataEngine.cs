/*
 * Declares the contract a database engine fulfils: the vendor's quoting, locking-hint and
 * parameter-syntax strings; its driver type and vendor; factories that turn a connection string
 * into a DbConnection or a DataConnection; and rendering a SqlWhereClause into that vendor's SQL.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Web;

namespace Zalvalin.Basics
{
    public interface IDataEngine
    {
        string Name { get; set; }
        string LeftNameBracket { get; }
        string RightNameBracket { get; }
        string NoLock { get; }
        string PlaceHolder { get; }
        string ParamNamePrefix { get; }
        Type Driver { get; set; }
        string DriverName { get; set; }
        DatabaseVendor Vendor { get; set; }
        DbConnection CreateConnection(string connString);
        DataConnection ToDataConnection(string connString);
        object CreateFactory();
        void RenderSql(SqlWhereClause where);
    }

}
