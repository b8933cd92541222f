/*
 * Wraps one DbCommand, as created by DbConnector.CreateCursor, and exposes execution calls plus
 * parameter helpers that find or create a parameter by name. Dispose raises the Disposed event
 * before releasing the command. An implicit conversion lets the cursor stand in wherever a
 * DbCommand is expected.
 */
using System;
using System.Data.Common;
using System.Data;

namespace Zalvalin.Basics {



  public class SqlCursor : IDisposable {
    public DbCommand Command;


    public event SqlCursorEventHandler Disposed;
    /// <summary>
    /// Handlers receive the cursor both as sender and inside the event args.
    /// </summary>
    public delegate void SqlCursorEventHandler(SqlCursor sender, SqlCursorEventArgs e);


    public SqlCursor(DbCommand cmd) {
      Command = cmd;
    }

    public string CommandText { get { return Command.CommandText; } }
    public DbTransaction Transaction { get { return Command.Transaction; } set { Command.Transaction = value; } }
    public int CommandTimeout { get { return Command.CommandTimeout; } set { Command.CommandTimeout = value; } }

    public DbDataReader ExecuteReader() {
      return Command.ExecuteReader();
    }

    public int ExecuteNonQuery() {
      return Command.ExecuteNonQuery();
    }

    public object ExecuteScalar() {
      return Command.ExecuteScalar();
    }


    public DbParameter AddWithValue(string parameterName, object value) {
      DbParameter result = null;
      // Reusing a name overwrites the existing parameter's value, so the command never holds two
      // parameters of one name. For example, calling with @id and 1, then @id and 2, leaves one
      // @id of 2.
      if (Command.Parameters.Contains(parameterName)) {
        result = Command.Parameters[parameterName];
        result.Value = value;
      }
      else {
        result = Command.CreateParameter();
        result.ParameterName = parameterName;
        result.Value = value;
        Command.Parameters.Add(result);
      }
      return result;
    }

    public DbParameter Add(string parameterName) {
      DbParameter result = null;
      // An existing parameter is returned unchanged; a new one gets only its name, leaving the
      // value to the caller.
      if (Command.Parameters.Contains(parameterName)) {
        result = Command.Parameters[parameterName];
      }
      else {
        result = Command.CreateParameter();
        result.ParameterName = parameterName;
        Command.Parameters.Add(result);
      }
      return result;
    }

    public DbParameter Add(string parameterName, DbType sqlDbType) {
      DbParameter result = null;
      if (Command.Parameters.Contains(parameterName)) {
        result = Command.Parameters[parameterName];
        // Each Add overload overwrites on an existing parameter only the properties it receives
        // and keeps the rest.
        result.DbType = sqlDbType;
      }
      else {
        result = Command.CreateParameter();
        result.ParameterName = parameterName;
        result.DbType = sqlDbType;
        Command.Parameters.Add(result);
      }
      return result;
    }

    public DbParameter Add(string parameterName, DbType sqlDbType, Int32 size) {
      DbParameter result = null;
      if (Command.Parameters.Contains(parameterName)) {
        result = Command.Parameters[parameterName];
        result.DbType = sqlDbType;
        result.Size = size;
      }
      else {
        result = Command.CreateParameter();
        result.ParameterName = parameterName;
        result.DbType = sqlDbType;
        result.Size = size;
        Command.Parameters.Add(result);
      }
      return result;
    }
    public DbParameter Add(string parameterName, DbType sqlDbType, Int32 size, string sourceColumn) {
      DbParameter result = null;
      if (Command.Parameters.Contains(parameterName)) {
        result = Command.Parameters[parameterName];
        result.DbType = sqlDbType;
        result.Size = size;
        result.SourceColumn = sourceColumn;
      }
      else {
        result = Command.CreateParameter();
        result.ParameterName = parameterName;
        result.DbType = sqlDbType;
        result.Size = size;
        result.SourceColumn = sourceColumn;
        Command.Parameters.Add(result);
      }
      return result;
    }



    public void Dispose() {
      // Handlers run while Command is still set, so they can read the command. Each call raises
      // the event again, but the command is disposed only once.
      if (Disposed != null) {
        Disposed(this, new SqlCursorEventArgs(this));
      }

      if (Command != null) {
        Command.Dispose();
        Command = null;
      }
    }



    public static implicit operator DbCommand(SqlCursor cursor) {
      // Returns null once the cursor has been disposed.
      return cursor.Command;
    }
  }



  public class SqlCursorEventArgs : EventArgs {
    public SqlCursor Cursor;
    public bool Cancel = false;
    public SqlCursorEventArgs(SqlCursor cursor) {
      Cursor = cursor;
    }
  }

}
