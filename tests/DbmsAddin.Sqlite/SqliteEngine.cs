using Zalvalin.Basics;

namespace DbmsAddin.Sqlite {
  /// <summary>
  /// The caller's plug-in of the add-in tests: an engine for the SQLite vendor that opens its
  /// connections through the ODBC driver.
  /// </summary>
  [DataEngine]
  public class SqliteEngine : OdbcDataEngine, IDataEngine {
    public new string Name { get { return "SQLite add-in"; } set { } }
    public new DatabaseVendor Vendor { get { return DatabaseVendor.SQLite; } set { } }
  }
}
