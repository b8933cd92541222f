using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;

namespace Zalvalin.Basics {
  /// <summary>
  /// Datenbankverbindung. Kann als eine OwnerdConnection geführt werden, wenn sie selbst eine Verbindung aufbaut, oder als eine Abhängiger Verbindung mit Shared Connection.
  /// Bei OwnerConnection  oblieg es dem Owner die Connection zu schliessen. Beim Shareconnections wird Close ingoriert.
  /// </summary>
  public class DbConnector : IDisposable {

    public DbConnection Connection;
    public DataConnection DataConnection;
    public DbTransaction Transaction;


    /// <summary>
    /// This runs before every constructor body, so the lookup happens even when Open or a parent
    /// replaces Engine.
    /// </summary>
    public IDataEngine Engine = DataEngineList.GetEngine(DatabaseVendor.SqlServer);

    public DatabaseVendor Vendor { get { return Engine.Vendor; } }
    public string PlaceHolder { get { return Engine.PlaceHolder; } }
    public string ParamNamePrefix { get { return Engine.ParamNamePrefix; } }
    public string NoLock { get { return Engine.NoLock; } }
    public string NameCastLeft { get { return Engine.LeftNameBracket; } }
    public string NameCastRight { get { return Engine.RightNameBracket; } }


    public bool IsTransOwner = false;
    public bool IsConnOwner = false;


    /// <summary>
    /// Öffnet anhand der Standard Konfiguration eine zusätzliche Verbindung ohne Transaction.
    /// </summary>
    public DbConnector() {
      Open(Config.Instanz.DataConnection, TransactionLevel.NoTransaction);
    }

    /// <summary>
    /// Öffnet anhand der Standard Konfiguration eine zusätzliche Verbindung.
    /// Hierbei wird die Transaction optional aufgebaut.
    /// </summary>
    /// <param name="level">Gibt an ob eine Transaction geölffnet werden muss.</param>
    public DbConnector(TransactionLevel level) {
      Open(Config.Instanz.DataConnection, level);
    }


    /// <summary>
    /// Öffnet anhand des Connectionstrings eine zusätzliche Verbindung.
    /// Hierbei wird die Transaction optional aufgebaut.
    /// </summary>
    public DbConnector(string connstr, TransactionLevel level) {
      Open(new DataConnection(connstr), level);
    }
    /// <summary>
    /// With a parent the transaction level is not used; the parent's transaction is shared as it
    /// stands.
    /// </summary>
    public DbConnector(DbConnector parent, string databaseId = null)
      : this(parent, TransactionLevel.WithTransaction, databaseId) { }
    public DbConnector(TransactionLevel level, string databaseId = null)
      : this(null, level, databaseId) { }
    /// <summary>
    /// Erzeugt eine Datenbankverbindung anhand einer existierenden Verbindung. Hierbei wird die Connection geteilt.
    /// Das Schliessen der Connection liegt hierbei in der Verantwortung der Owner Connection.
    /// </summary>
    public DbConnector(DbConnector parent, TransactionLevel level, string databaseId = null) {
      // Shared mode: connection and transaction are borrowed and both owner flags stay false, so
      // Dispose leaves them open. DataConnection stays null, so commands get the 600 second
      // timeout.
      if (parent != null) {
        Connection = parent.Connection;
        Transaction = parent.Transaction;
        IsTransOwner = false;
        Engine = parent.Engine;
      }
      else {
        DataConnection dataConnection;
        if (databaseId != null) {
          dataConnection = Config.Instanz.GetConnection(databaseId);
        }
        else {
          dataConnection = Config.Instanz.DataConnection;
        }
        Open(dataConnection, level);
      }
    }

    /// <summary>
    /// Erzeugt eine Datenbankverbindung anhand einer Connectionstring. 
    /// </summary>
    public DbConnector(string connectionString) {
      Open(new DataConnection(connectionString), TransactionLevel.NoTransaction);
    }

    public DbConnector(DataConnection dc) {
      Open(dc, TransactionLevel.NoTransaction);
    }

    public DbConnector(DataConnection dc, TransactionLevel level) {
      Open(dc, level);
    }


    /// <summary>
    /// Erzeuge eine neue Connection
    /// </summary>
    protected void Open(DataConnection conn, TransactionLevel level) {
      this.DataConnection = conn;
      Ensure.IsNotNull(conn, "DataConnection is not set");
      Engine = DataEngineList.GetEngine(conn);

      // The message lists the config file, the base directory and the registered engines, to show
      // which add-in was not found.
      if (Engine == null) {
        string m = String.Format("No engine found for database {0}.{1}", conn.Vendor, conn.Number)
          + "\r\nConfigFile: " + Config.ConfigFile + "\r\nAppDir:" + AppDomain.CurrentDomain.BaseDirectory + "\r\nExisting Engines:\r\n";
        foreach (IDataEngine e in DataEngineList.Engines) {
          m += "Name: " + e.Name + " Vendor: " + e.Vendor + " DriverName: " + e.DriverName + "\r\n";
        }
        Ensure.IsNotNull(Engine, m);
      }
      Ensure.IsFalse(String.IsNullOrEmpty(conn.ConnectionString), "Connectionstring is not set");


      Connection = Engine.CreateConnection(conn.ConnectionString);
      if (Connection == null) {
        throw new Exception("Unknown connection settings");
      }
      Connection.Open();
      if (Engine.Vendor == DatabaseVendor.SQLite) {
        CreateCommand("PRAGMA page_size = 8192").ExecuteNonQuery();
        CreateCommand("PRAGMA cache_size = 120000").ExecuteNonQuery();
        CreateCommand("PRAGMA default_temp_store = MEMORY").ExecuteNonQuery();
        CreateCommand("PRAGMA temp_store = MEMORY").ExecuteNonQuery();
        CreateCommand("PRAGMA count_changes = 1").ExecuteNonQuery();
      }

      // Any level other than WithTransaction opens no transaction.
      if (level == TransactionLevel.WithTransaction)
        Transaction = Connection.BeginTransaction();
      else
        Transaction = null;
      // The owner flags decide what Dispose releases.
      IsTransOwner = Transaction != null;
      IsConnOwner = true;
    }


    /// <summary>
    /// Erzeuge ein Befehlsobjekt. Achtung, dieses kann nicht von der Benutzende Classe wieder aufgeräumt werden, solange es nicht mit Close oder Dispose
    /// geschlossen oder das zugehörige Connection Objekt geschlossen wird. 
    /// </summary>
    public virtual DbCommand CreateCommand(string sql) {
      DbCommand cmd = Connection.CreateCommand();
      cmd.CommandText = sql;
      cmd.Transaction = Transaction;

      // A CommandTimeOut below 60, zero included, falls back to 600 seconds: 30 gives 600, 120
      // gives 120.
      if (DataConnection != null && DataConnection.CommandTimeOut >= 60) {
        cmd.CommandTimeout = DataConnection.CommandTimeOut;
      }
      else {
        cmd.CommandTimeout = 600; // nach [SQL] Server Konfiguration "remote query timeout" (600)
      }
      return cmd;
    }

    public SqlCursor CreateCursor(string sql) {
      return new SqlCursor(CreateCommand(sql));
    }


    /// <summary>
    /// Starte eine Transaktion, falls noch nicht vorhanden.
    /// </summary>
    public DbTransaction BeginTransaction() {
      // A transaction inherited from a parent is returned without taking ownership.
      if (Transaction == null) {
        Transaction = Connection.BeginTransaction();
        IsTransOwner = true;
      }
      return Transaction;
    }


    /// <summary>
    /// Schliesst die Transaktion ab wenn vorhanden.
    /// </summary>
    public void Commit() {
      // Only an owned transaction is committed and released; a borrowed one stays with its owner.
      if (IsTransOwner && Transaction != null) {
        Transaction.Commit();
        Transaction.Dispose();
        Transaction = null;
      }
    }


    /// <summary>
    /// Starte neue Transaktion. Schliesst die Aktuelle Transaktion ab. 
    /// Zuvor geöffnete SQL Objekte sind ab diesem Zeitpunkt ungültig.
    /// </summary>
    public DbTransaction Recommit() {
      this.Commit();
      return this.BeginTransaction();
    }



    /// <summary>
    /// Bricht die Transaktion ab
    /// </summary>
    public void Rollback() {
      // As in Commit, the finished transaction is released, so BeginTransaction starts a new one.
      if (Transaction != null) {
        Transaction.Rollback();
        Transaction.Dispose();
        Transaction = null;
      }
    }


    /// <summary>
    /// Gibt den korrekt escapeten Name dieser Tabelle für SQL zurück.
    /// </summary>
    public string GetSqlName(string name) {
      // Only the left bracket decides; e.g. "Kunde" becomes "[Kunde]" for SQL Server and stays
      // "Kunde" for ODBC.
      if (Engine.LeftNameBracket.Length > 0)
        return Engine.LeftNameBracket + name + Engine.RightNameBracket;
      else
        return name;
    }


    /// <summary>
    /// Offene Connection ggf. schliessen.
    /// </summary>
    #region IDisposable Members
    public void Dispose() {
      // The transaction goes before the connection; fields are cleared regardless of ownership, so
      // a second Dispose does nothing.
      if (IsTransOwner && Transaction != null) {
        Transaction.Dispose();
      }
      Transaction = null;
      if (IsConnOwner && Connection != null) {
        Connection.Dispose();
      }
      Connection = null;
    }
    #endregion
  }
}
