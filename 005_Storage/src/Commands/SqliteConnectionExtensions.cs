/*
 * Extension methods on a SqliteConnection run a scalar query, whose text comes from a string
 * table, and return its result as an int or a long.
 */
using System;
using Commands;
using Microsoft.Data.Sqlite;

namespace Commands
{

  public static class SqliteConnectionExtensions
  {
    const string LastInsertRowIdFunction = "last_insert_rowid()";

    const string SelectLastInsertRowId =
      @"SELECT last_insert_rowid()";

    public static int GetLastInsertRowIdAsInt32(this SqliteConnection connection)
    {
      using var command = connection.CreateCommand();
      command.CommandText = Localization.StringTable.GetText314();
      // Convert.ToInt32 throws OverflowException once the value passes Int32.MaxValue, so large
      // tables need the Int64 variant below.
      return Convert.ToInt32(command.ExecuteScalar());
    }

    public static long GetLastInsertRowIdAsInt64(this SqliteConnection connection)
    {
      using var command = connection.CreateCommand();
      command.CommandText = Localization.StringTable.GetText314();
      return Convert.ToInt64(command.ExecuteScalar());
    }

  }

}
