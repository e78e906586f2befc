using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Localization;
using Microsoft.Data.Sqlite;
using Seldevel.Utils;

namespace Storage
{
    /// <summary>
    /// Builds a database's tables and indexes, trims old sample sets, and updates one column of a
    /// session's row.
    /// </summary>
    public static class SqliteHelper
    {
        /// <summary>Creates each table (key) with its column definitions (value), when it doesn't exist.</summary>
        public static void InsertGroups(SqliteConnection connection, Dictionary<string, string[]> tables)
        {
            using (var command = connection.CreateCommand())
            {
                foreach (KeyValuePair<string, string[]> table in tables)
                {
                    command.CommandText = string.Format(StringTable.GetText76(), table.Key, string.Join(StringTable.GetText68(), table.Value));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates an index for each document: on the table its title names, over the columns its tags
        /// name, unique when it is enabled.
        /// </summary>
        public static void InsertRecords(SqliteConnection connection, List<Document> indexes)
        {
            using (var command = connection.CreateCommand())
            {
                foreach (Document index in indexes)
                {
                    string name = index.GetTitle().Trim() + "_" + string.Join("_", index.GetTags()).Trim();
                    command.CommandText = string.Format(index.GetEnabled() ? StringTable.GetString794() : StringTable.GetString793(),
                        name, index.GetTitle(), string.Join(StringTable.GetText68(), index.GetTags()));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Deletes the sample sets older than the given age.</summary>
        public static int PurgeOlderThan(SqliteConnection connection, TimeSpan age)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = StringTable.GetString795();
                command.Parameters.AddWithValue(StringTable.GetString505(), (Utils.Clock.UtcNow - age).ToUnixTime());
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Marks the database with the program's schema version.</summary>
        public static void CreateSchema(SqliteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = string.Format(StringTable.GetString796(), SqliteDatabase3.CurrentSchemaVersion);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Sets one column of a session's row.</summary>
        public static Task UpdateRowAsync(SqliteDatabase database, long id, string column, object value)
        {
            return database.RunWriteAsync(connection =>
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = string.Format(StringTable.GetString797(), column);
                    command.Parameters.AddWithValue(StringTable.GetString804(), value ?? DBNull.Value);
                    command.Parameters.AddWithValue(StringTable.GetText305(), id);
                    command.ExecuteNonQuery();
                }
                return Task.CompletedTask;
            });
        }
    }
}
