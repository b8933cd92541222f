/*
 * Describes the SQL Server database engine. It holds the name, vendor and driver data that
 * DataEngineList registers, supplies SQL Server syntax pieces (bracket quoting, the NOLOCK hint
 * and @-prefixed parameters), and opens SqlConnections. DbConnector reads these values to build
 * its commands.
 */
using System;

using System.Data.SqlClient;
using System.Data.Common;


namespace Zalvalin.Basics {


  public class DataEngine : IDataEngine {
    public string ConnectionString;
    public string Name { get; set; }
    public DatabaseVendor Vendor { get; set; }
    public Type Driver { get; set; }
    public string DriverName { get; set; }

    /// <summary>
    /// Name quoting defaults to square brackets, so Orders becomes [Orders]; both sides can be
    /// replaced.
    /// </summary>
    private string _LeftNameBracket = "[";
    public string LeftNameBracket { get { return _LeftNameBracket; } set { _LeftNameBracket = value; } }
    private string _RightNameBracket = "]";
    public string RightNameBracket { get { return _RightNameBracket; } set { _RightNameBracket = value; } }

    public string NoLock { get { return " (NOLOCK) "; } }
    public string PlaceHolder { get { return "@"; } }
    public string ParamNamePrefix { get { return "@"; } }

    public DbConnection CreateConnection(string connString) {
      // The vendor must be SqlServer, since only a SqlConnection is ever built here, whatever
      // Driver holds.
      Ensure.IsTrue(this.Vendor == DatabaseVendor.SqlServer, "Wrong connection settings");
      return new SqlConnection(connString);
    }


    public override string ToString() {
      return Name;
    }

    public DataConnection ToDataConnection(string connString) {
      return new DataConnection { Vendor = Vendor, ConnectionString = connString };
    }

    public DataEngine Clone() {
      return (DataEngine)TypeUtil.Clone(this, true);
    }


    public object CreateFactory() {
      return SqlClientFactory.Instance;
    }

    public void RenderSql(SqlWhereClause where) {
      SqlUtil.RenderSql(this, where);
    }



  }

}
