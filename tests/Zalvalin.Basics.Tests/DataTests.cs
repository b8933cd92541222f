/*
 * Checks the data layer against real SQLite files opened through the ODBC driver. TestEnv gives
 * each test a new file, so no test sees another's rows. Config tests write a settings file, load
 * it back into the static Config.Instanz and look connections up by key. Connector tests share a
 * connection and transaction between a parent and a child DbConnector and check commit and
 * rollback by counting rows. The rest cover engine lookup by vendor, SQL rendering per engine, row
 * readers and rows, query parameters, the holiday table and SqlUtil's null handling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;
using Zalvalin.Basics;

public class DataTests {
  static int Count(DbConnector db, string table) {
    return SqlUtil.ToInt32(db.CreateCommand("SELECT COUNT(*) FROM " + table).ExecuteScalar());
  }

  [Fact]
  public void ConfigSavesLoadsAndPicksConnections() {
    string file = Path.Combine(TestEnv.NewDir(), "settings.xml");
    // Points the static Config at a fresh temporary file, so the later parameterless Load reads
    // exactly what Save writes here.
    Config.ConfigFile = file;
    // The main DataConnection is kept apart from ConnectionList; GetConnection("1") returns it.
    var config = new Config { DataConnection = new DataConnection { Vendor = DatabaseVendor.Odbc, ConnectionString = "first" } };
    config.Add("second", "2", DatabaseVendor.Odbc);
    // Adding again under key "2" replaces the earlier entry: the loaded list holds one connection,
    // with the SqlServer vendor of this second call.
    config.Add("replaced", "2", DatabaseVendor.SqlServer);
    config.Emails.Recipients = new[] { "chef@example.org" };
    // Save writes a sibling .xsd schema next to the XML. The XML refers to it by a relative
    // schemaLocation, as the next two asserts check.
    config.Save(file);

    Assert.True(File.Exists(Path.ChangeExtension(file, ".xsd")));
    Assert.Contains("xsi:schemaLocation=\"http://www.w3.org/2001/XMLSchema settings.xsd\"", File.ReadAllText(file));
    // Load reads Config.ConfigFile and installs the result as Config.Instanz, so later code using
    // the static instance sees the loaded settings.
    Config loaded = Config.Load();
    Assert.Same(loaded, Config.Instanz);
    Assert.Equal(new[] { "chef@example.org" }, loaded.Emails.Recipients);
    Assert.Equal(DatabaseVendor.Odbc, loaded.DataConnection.Vendor);
    var other = Assert.Single(loaded.ConnectionList);
    Assert.Equal(DatabaseVendor.SqlServer, other.Vendor);
    // Key "2" finds the list entry, "1" the main connection, and an unknown key or an empty Config
    // gives null rather than throwing.
    Assert.Same(other, loaded.GetConnection("2"));
    Assert.Same(loaded.DataConnection, loaded.GetConnection("1"));
    Assert.Null(loaded.GetConnection("3"));
    Assert.Null(new Config().GetConnection("2"));
    var listOnly = new Config();
    // Add returns the DataConnection it stored, so the caller can keep working on the same object
    // that GetConnection later hands out.
    DataConnection listed = listOnly.Add("listed", "2", DatabaseVendor.Odbc);
    Assert.Same(listed, listOnly.GetConnection("2"));
  }

  [Fact]
  public void ConnectorWritesReadsAndKeepsOrDropsTransactions() {
    DataConnection dc = TestEnv.NewDatabase();
    using (var db = new DbConnector(dc)) {
      db.CreateCommand("CREATE TABLE Kunde (Id INTEGER, Name VARCHAR(20))").ExecuteNonQuery();
      // The ? markers are bound by position. Calling AddWithValue again with a name already added
      // replaces its value instead of adding a parameter, so after two rows the command still has
      // 2 parameters.
      using (SqlCursor cursor = db.CreateCursor("INSERT INTO Kunde (Id, Name) VALUES (?, ?)")) {
        cursor.AddWithValue("id", 1);
        cursor.AddWithValue("name", "Anna");
        cursor.ExecuteNonQuery();
        cursor.AddWithValue("id", 2);
        cursor.AddWithValue("name", "Bert");
        cursor.ExecuteNonQuery();
        Assert.Equal(2, cursor.Command.Parameters.Count);
      }
      Assert.Equal("Bert", db.CreateCommand("SELECT Name FROM Kunde WHERE Id = 2").ExecuteScalar());

      db.BeginTransaction();
      // A connector built from another one reuses its open connection and its transaction instead
      // of opening its own.
      using (var child = new DbConnector(db)) {
        Assert.Same(db.Connection, child.Connection);
        Assert.Same(db.Transaction, child.Transaction);
        child.CreateCommand("INSERT INTO Kunde (Id, Name) VALUES (3, 'Cora')").ExecuteNonQuery();
        child.Commit();
      }
      Assert.Equal(ConnectionState.Open, db.Connection.State);
      db.Commit();

      db.BeginTransaction();
      // The delete is seen inside the transaction (count 0). The rollback restores all 3 rows,
      // which the next block confirms.
      db.CreateCommand("DELETE FROM Kunde").ExecuteNonQuery();
      Assert.Equal(0, Count(db, "Kunde"));
      db.Rollback();
    }
    // WithTransaction starts the connector with a transaction open. Rollback is called here with
    // and without changes, and twice in a row, and must not throw either way.
    using (var db = new DbConnector(dc, TransactionLevel.WithTransaction)) {
      Assert.Equal(3, Count(db, "Kunde"));
      db.Rollback();
      db.BeginTransaction();
      db.CreateCommand("DELETE FROM Kunde").ExecuteNonQuery();
      db.Rollback();
      Assert.Equal(3, Count(db, "Kunde"));
      db.Rollback();
      Assert.Equal("Kunde", db.GetSqlName("Kunde"));
      // Swapping the engine changes only how names are quoted: ODBC leaves "Kunde" bare, the SQL
      // Server engine wraps it in brackets.
      db.Engine = DataEngineList.GetEngine(DatabaseVendor.SqlServer);
      Assert.Equal("[Kunde]", db.GetSqlName("Kunde"));
    }
  }

  [Fact]
  public void ConnectorWithoutEngineListsTheEngines() {
    // A null DataConnection is refused with a plain Exception whose message is checked exactly.
    Assert.Equal("DataConnection is not set", Assert.Throws<Exception>(() => new DbConnector((DataConnection)null)).Message);
    // For a vendor without a registered engine, the message names the vendor and then lists every
    // known engine as "Name: ... Vendor: ..." entries.
    var ex = Assert.Throws<Exception>(() => new DbConnector(new DataConnection { Vendor = DatabaseVendor.Oracle, ConnectionString = "x" }));
    Assert.Contains("No engine found for database Oracle.1", ex.Message);
    Assert.Contains("Name: SQL Server Vendor: SqlServer", ex.Message);
    Assert.Contains("Name: Odbc Vendor: Odbc", ex.Message);
  }

  [Fact]
  public void EngineListKeepsOneEnginePerVendorAndLoadsAddins() {
    // Engines is the shared static list behind both GetEngine overloads, by vendor and by
    // DataConnection.
    DataEngineList engines = DataEngineList.Engines;
    Assert.Equal("SQL Server", DataEngineList.GetEngine(DatabaseVendor.SqlServer).Name);
    Assert.IsType<OdbcDataEngine>(DataEngineList.GetEngine(new DataConnection { Vendor = DatabaseVendor.Odbc }));
    int count = engines.Count;
    // A second engine for a vendor already present is not added, so the count stays the same.
    engines.Add(new OdbcDataEngine());
    Assert.Equal(count, engines.Count);

    // DbmsAddin.Sqlite.dll lies in the test's folder; its engine opens the file through ODBC.
    Assert.Equal("SQLite add-in", DataEngineList.GetEngine(DatabaseVendor.SQLite).Name);
    // Reuses NewDatabase's ODBC connection string but asks for the SQLite vendor, so the add-in
    // engine is chosen instead of the plain ODBC engine.
    var dc = new DataConnection { Vendor = DatabaseVendor.SQLite, ConnectionString = TestEnv.NewDatabase().ConnectionString };
    using (var db = new DbConnector(dc)) {
      Assert.Equal(DatabaseVendor.SQLite, db.Vendor);
      Assert.Equal("8192", SqlUtil.ToString(db.CreateCommand("PRAGMA page_size").ExecuteScalar()));
    }
  }

  [Fact]
  public void EnginesRenderSqlCreateFactoriesAndCopy() {
    // The text is written in SQL Server style, with bracketed names and @ parameters; each engine
    // rewrites it for its own dialect.
    var query = new SqlQuery("[Ort] = @ort AND [Plz] = @plz");
    query.Add("ort", "Bonn");
    query.Add("plz", "53111");
    var sqlServer = (DataEngine)DataEngineList.GetEngine(DatabaseVendor.SqlServer);
    IDataEngine odbc = DataEngineList.GetEngine(DatabaseVendor.Odbc);
    SqlWhereClause where = query.ToWhere();
    // The SQL Server engine keeps the text as written, since it already matches that dialect.
    sqlServer.RenderSql(where);
    Assert.Equal("[Ort] = @ort AND [Plz] = @plz", where.Sql);
    where = query.ToWhere();
    odbc.RenderSql(where);
    // ODBC drops the brackets and turns each named parameter into a positional ? marker.
    Assert.Equal("Ort = ? AND Plz = ?", where.Sql);
    // Only the clause's own parameters become markers, a longer name included.
    where = new SqlQuery("[Id] = @id OR [Idx] = @idx OR [X] = @other").ToWhere();
    where.Add("idx", 1);
    where.Add("id", 2);
    odbc.RenderSql(where);
    Assert.Equal("Id = ? OR Idx = ? OR X = @other", where.Sql);

    // The SQL Server engine hands out the SqlClient factory singleton itself.
    Assert.Same(SqlClientFactory.Instance, sqlServer.CreateFactory());
    // The ODBC factory comes back as object and must be cast before use. Opening a new SQLite file
    // shows it is a working provider.
    using (DbConnection conn = ((DbProviderFactory)odbc.CreateFactory()).CreateConnection()) {
      conn.ConnectionString = TestEnv.NewDatabase().ConnectionString;
      conn.Open();
      Assert.Equal(ConnectionState.Open, conn.State);
    }

    // Clone gives a separate engine with the same name, vendor and name brackets.
    DataEngine clone = sqlServer.Clone();
    Assert.NotSame(sqlServer, clone);
    Assert.Equal("SQL Server", clone.Name);
    Assert.Equal(DatabaseVendor.SqlServer, clone.Vendor);
    Assert.Equal("[", clone.LeftNameBracket);
    // ToDataConnection wraps a bare connection string with the engine's vendor and provider name.
    DataConnection dc = odbc.ToDataConnection("Driver=SQLite3");
    Assert.Equal(DatabaseVendor.Odbc, dc.Vendor);
    Assert.Equal("Odbc", dc.Provider);
    Assert.Equal("Driver=SQLite3", dc.ConnectionString);
    Assert.Equal(DatabaseVendor.SqlServer, sqlServer.ToDataConnection("server=x").Vendor);
  }

  [Fact]
  public void RowReaderGivesRowsFieldsAndDataSet() {
    using (var db = new DbConnector(TestEnv.NewDatabase())) {
      // Name is NOT NULL and 10 wide, and the first value has trailing spaces; the asserts below
      // check both the schema and the trimming.
      db.CreateCommand("CREATE TABLE Posten (Name VARCHAR(10) NOT NULL, Betrag DOUBLE, Leer VARCHAR(5))").ExecuteNonQuery();
      db.CreateCommand("INSERT INTO Posten VALUES ('Anna  ', 3.5, NULL)").ExecuteNonQuery();
      db.CreateCommand("INSERT INTO Posten VALUES ('Bert', 10.25, NULL)").ExecuteNonQuery();
      // The reader is filled when built: Count is already 2 before the first Read.
      var rows = new SqlRowReader(db.CreateCommand("SELECT Name, Betrag, Leer FROM Posten ORDER BY Name"));

      Assert.Equal(2, rows.Count);
      Assert.Equal(3, rows.FieldCount);
      Assert.Equal("Betrag", rows.GetName(1));
      // Field names match ignoring case, through SqlFieldList.Contains.
      Assert.True(rows.Contains("betrag"));
      Assert.False(rows.Contains("Preis"));
      // MaxLength and AllowDBNull come from the reader's schema: 10 for VARCHAR(10), false for NOT
      // NULL.
      Assert.Equal(10, rows.Fields[0].MaxLength);
      Assert.False(rows.Fields[0].AllowDBNull);
      Assert.True(rows.Read());
      // The indexer matches names ignoring case. The stored trailing spaces come back trimmed: 6
      // stored characters give a 4-letter value.
      Assert.Equal("Anna", rows["name"]);
      Assert.Equal(3.5, rows.CurrentRow.GetDouble("Betrag"));
      Assert.True(rows.Read());
      Assert.Equal(10.25, Convert.ToDouble(rows.GetValue(1)));
      // Read returns false once both rows are used up.
      Assert.False(rows.Read());

      // GetDataSet still returns every row after reading is done. The table is named "Data", and
      // SQL NULL appears there as DBNull.
      DataTable table = rows.GetDataSet().Tables["Data"];
      Assert.Equal("Bert", table.Rows[1]["Name"]);
      Assert.Equal(DBNull.Value, table.Rows[0]["Leer"]);
    }
  }

  [Fact]
  public void SqlRowGettersTreatNullAndDBNullAsDefaults() {
    // SqlRow is a name-to-value list whose typed getters turn null and DBNull into each type's
    // default.
    var row = new SqlRow();
    row.Add("Leer", DBNull.Value);
    row.Add("Nichts", null);
    row.Add("Zahl", "42");
    row.Add("Datum", "2026-12-24");
    row.Add("Blank", " ");

    // Name lookup ignores case, and DBNull reads as a null string.
    Assert.Null(row.GetString("leer"));
    Assert.Equal(0, row.GetInt32("Nichts"));
    Assert.Equal(0, row.GetInt16("Leer"));
    Assert.Equal(0, row.GetByte("Leer"));
    Assert.False(row.GetBoolean("Leer"));
    Assert.Equal(0m, row.GetDecimal("Nichts"));
    Assert.Equal(0f, row.GetFloat("Leer"));
    // GetDateTime returns a nullable; a missing value gives null instead of DateTime.MinValue.
    Assert.Null(row.GetDateTime("Leer"));
    Assert.Equal(42, row.GetInt32("Zahl"));
    Assert.Equal(42m, row.GetDecimal("Zahl"));
    Assert.Equal(new DateTime(2026, 12, 24), row.GetDateTime("Datum", "yyyy-MM-dd"));
    // A blank string gives null, with or without an exact format.
    Assert.Null(row.GetDateTime("Blank", "yyyy-MM-dd"));
    Assert.Null(row.GetDateTime("Blank"));
    Assert.True(row.IsNull("Leer"));
    Assert.False(row.IsNull("Zahl"));
    // IsNullSilent treats a missing name as null, while the indexer throws KeyNotFoundException
    // for it.
    Assert.True(row.IsNullSilent("Fehlt"));
    Assert.Throws<KeyNotFoundException>(() => row["Fehlt"]);
    // ToSqlValue turns null into DBNull so the value can be bound as a parameter.
    Assert.Equal(DBNull.Value, row.ToSqlValue("Nichts"));

    // ToNull changes the row in place, replacing DBNull with null, and returns the same row so
    // calls can be chained.
    Assert.Same(row, row.ToNull());
    Assert.Null(row["Leer"]);
    // Values are joined in alphabetical order of their names (Blank, Datum, Leer, Nichts, Zahl),
    // with null as empty text.
    Assert.Equal(" ;2026-12-24;;;42", row.ToString(";"));
    SqlRow clone = row.Clone();
    // The clone holds its own values, so changing one leaves the original's "42" as it was.
    clone["Zahl"] = 7;
    Assert.Equal("42", row["Zahl"]);
    Assert.Equal("Blank= , Datum=2026-12-24, Leer=, Nichts=, Zahl=7", clone.ToString());
  }

  [Fact]
  public void RowReportAlignsColumnsAndRounds() {
    // Invariant culture fixes the decimal point to '.' in the expected text.
    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
    // A reader made without a command starts empty and is filled with Add.
    var rows = new SqlRowReader();
    var row = new SqlRow();
    row.Add("Name", "Anna");
    row.Add("Betrag", 3.14159m);
    row.Add("Menge", 2);
    rows.Add(row);
    rows.Add(new SqlRow { { "Name", null }, { "Betrag", null }, { "Menge", null } });
    // RoundDigits 2 rounds 3.14159 to 3.14.
    var format = new SqlRowFormatList(rows) { RoundDigits = 2 };
    format["Betrag"] = 8;
    // Widths are set per column and matched by name ignoring case. Width 2 cuts the Name value to
    // its first two letters.
    format["name"] = 2;

    // Columns come out sorted by name and joined by one space. Betrag is 8 wide, with the number
    // right-aligned as "    3.14". Menge, given no width, takes its header length of 5. The
    // all-null row becomes 8+1+5+1+2 = 17 spaces.
    Assert.Equal("Betrag   Menge Na\r\n    3.14     2 An\r\n                 \r\n", rows.ToString(format));
  }

  [Fact]
  public void SqlQueryGivesEntityQueryAndWhere() {
    var query = new SqlQuery("Ort = @ort AND Plz = @plz");
    query.Add("ort", "Bonn");
    query.Add("plz", 53111);

    // Each @name becomes {n}, numbered in the order the parameters were added, so the query can be
    // passed to an entity API together with EntityParameters.
    Assert.Equal("Ort = {0} AND Plz = {1}", query.EntityQuery);
    Assert.Equal(new object[] { "Bonn", 53111 }, query.EntityParameters);
    SqlWhereClause where = query.ToWhere();
    // ToWhere keeps the query text as Clause and the parameters as ordered key/value pairs.
    Assert.Equal(query.Query, where.Clause);
    Assert.Equal(2, where.Count);
    Assert.Equal("plz", where[1].Key);
    Assert.Equal(53111, where[1].Value);
    var numbered = new SqlQuery("@p1 < @p10");
    numbered.Add("p1", 1);
    numbered.Add("p10", 10);
    // @p1 is not matched as the start of @p10: the result is "{0} < {1}", not "{0} < {0}0".
    Assert.Equal("{0} < {1}", numbered.EntityQuery);
  }

  [Fact]
  public void HolidaysFromTheTableByState() {
    // Points Config at a new, empty database, so the first lookup fails because the Holiday table
    // does not exist yet.
    TestEnv.UseDatabase();
    Assert.ThrowsAny<Exception>(() => HolidyList.IsHoliday(new DateTime(2026, 12, 25)));
    using (var db = new DbConnector()) {
      // The table's SQL is read from Holiday.sql in the test's output folder.
      db.CreateCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Holiday.sql"))).ExecuteNonQuery();
      // An empty state list marks a holiday for every state.
      db.CreateCommand("INSERT INTO Holiday VALUES ('2026-12-25', '')").ExecuteNonQuery();
      // A comma list restricts the day to the states named in it.
      db.CreateCommand("INSERT INTO Holiday VALUES ('2026-01-06', 'BW,BY')").ExecuteNonQuery();
      db.CreateCommand("INSERT INTO Holiday VALUES ('2027-06-03', 'Nrw')").ExecuteNonQuery();
    }

    // The time of day is ignored when matching the date.
    Assert.True(HolidyList.IsHoliday(new DateTime(2026, 12, 25, 10, 30, 0)));
    Assert.True(HolidyList.IsHoliday(new DateTime(2026, 12, 25), Bundesland.Nrw));
    // Without a state, a day counts even if only some states keep it.
    Assert.True(HolidyList.IsHoliday(new DateTime(2026, 1, 6)));
    Assert.True(HolidyList.IsHoliday(new DateTime(2026, 1, 6), Bundesland.BW));
    Assert.False(HolidyList.IsHoliday(new DateTime(2026, 1, 6), Bundesland.Nrw));
    Assert.True(HolidyList.IsHoliday(new DateTime(2026, 1, 6), Bundesland.BY));
    // 'Nrw' in the table matches the enum member's name.
    Assert.True(HolidyList.IsHoliday(new DateTime(2027, 6, 3), Bundesland.Nrw));
    Assert.False(HolidyList.IsHoliday(new DateTime(2027, 6, 3), Bundesland.BY));
    Assert.False(HolidyList.IsHoliday(new DateTime(2026, 12, 24)));
  }

  [Fact]
  public void SqlUtilConvertsNullDBNullAndValues() {
    // null and DBNull go through the same checks: every converter gives its type's empty value.
    foreach (object empty in new object[] { null, DBNull.Value }) {
      Assert.True(SqlUtil.IsNull(empty));
      Assert.Equal(0, SqlUtil.ToInt32(empty));
      Assert.Equal(0, SqlUtil.ToInt16(empty));
      Assert.Equal(0m, SqlUtil.ToDecimal(empty));
      Assert.Equal(0d, SqlUtil.ToDouble(empty));
      Assert.Equal("", SqlUtil.ToString(empty));
      Assert.Equal("-", SqlUtil.ToString(empty, "-"));
      // Dates fall back to DateTime.MinValue, not null.
      Assert.Equal(DateTime.MinValue, SqlUtil.ToDateTime(empty));
      Assert.False(SqlUtil.ToBool(empty));
      Assert.Null(SqlUtil.ToObject(empty));
    }
    Assert.False(SqlUtil.IsNull(0));
    Assert.Equal(7, SqlUtil.ToInt32("7"));
    // Converts between numeric types too, here long to short.
    Assert.Equal(7, SqlUtil.ToInt16(7L));
    Assert.Equal(2.5m, SqlUtil.ToDecimal(2.5));
    Assert.Equal(2.5, SqlUtil.ToDouble(2.5m));
    Assert.Equal("7", SqlUtil.ToString(7, "-"));
    Assert.Equal(new DateTime(2026, 12, 24), SqlUtil.ToDateTime("2026-12-24"));
    Assert.True(SqlUtil.ToBool(1));
    Assert.Equal(7, SqlUtil.ToObject(7));
  }
}
