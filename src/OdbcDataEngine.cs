/*
 * Describes an ODBC engine whose identity is fixed: the Driver, DriverName, Name and Vendor
 * setters ignore assigned values. It uses positional "?" placeholders, no parameter name prefix
 * and no NOLOCK hint. It has no name brackets unless they are set, and it opens OdbcConnections
 * without checking the vendor.
 */
using System;

using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;

namespace Zalvalin.Basics {
  public class OdbcDataEngine : IDataEngine {

    public Type Driver { get { return typeof(OdbcConnection); } set { } }
    public string DriverName { get { return typeof(OdbcConnection).FullName; } set { } }
    public string Name { get { return "Odbc"; } set { } }

    /// <summary>
    /// Empty brackets make DbConnector.GetSqlName return names unquoted.
    /// </summary>
    private string _LeftNameBracket = "";
    public string LeftNameBracket { get { return _LeftNameBracket; } set { _LeftNameBracket = value; } }
    private string _RightNameBracket = "";
    public string RightNameBracket { get { return _RightNameBracket; } set { _RightNameBracket = value; } }


    public DatabaseVendor Vendor { get { return DatabaseVendor.Odbc; } set { } }
    public string NoLock { get { return ""; } }
    public string PlaceHolder { get { return "?"; } }
    public string ParamNamePrefix { get { return ""; } }

    public DbConnection CreateConnection(string connString) {
      return new OdbcConnection(connString);
    }

    public object CreateFactory() {
      return OdbcFactory.Instance;
    }

    public DataConnection ToDataConnection(string connString) {
      // Also sets Provider to the engine name "Odbc".
      return new DataConnection { Vendor = Vendor, ConnectionString = connString, Provider = Name };
    }

    public void RenderSql(SqlWhereClause where) {
      SqlUtil.RenderSql(this, where);
    }
  }




}
