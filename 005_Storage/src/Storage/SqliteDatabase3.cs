/*
 * SqliteDatabase3: the other half of the file-database migrator (C87A95BEBB1A923.cs holds the
 * steps): the database it works on, the on/off switch, the schema version the program writes,
 * the tables step 9 creates, and the entry point that checks and migrates a database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Commands;
using Localization;
using Microsoft.Data.Sqlite;

namespace Storage
{
    public partial class SqliteDatabase3
    {
        /// <summary>The schema version this program writes; a database with a newer one is refused.</summary>
        public const int CurrentSchemaVersion = 17;

        private static volatile bool enabled = true;

        private SqliteDatabase database;

        private readonly FileSystem fileSystem = new FileSystem();

        private SqliteDatabase3(SqliteDatabase database)
        {
            this.database = database;
        }

        /// <summary>Whether the file database is in use (false once it was found unusable and set aside).</summary>
        public static bool IsEnabled() => enabled;

        public static void SetEnabled(bool value) => enabled = value;

        /// <summary>The tables of a session database and their column definitions (the same as the in-memory database's).</summary>
        public static Dictionary<string, string[]> ColumnsByTable
        {
            get
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(RecordStore).TypeHandle);
                return RecordStore.GroupColumns;
            }
        }

        /// <summary>
        /// Checks and migrates a database to <see cref="CurrentSchemaVersion"/>. A database written by a
        /// newer program is refused: <see cref="SchemaVersionException"/> is thrown and it is left as it is.
        /// </summary>
        public static async Task MigrateAsync(SqliteDatabase database)
        {
            Exception refused = null;
            Func<Exception, Task> watch = ex =>
            {
                if (ex is SchemaVersionException)
                    refused = ex;
                return Task.CompletedTask;
            };

            database.ErrorOccurred += watch;
            try
            {
                await new SqliteDatabase3(database).OpenAndMigrate();
            }
            finally
            {
                database.ErrorOccurred -= watch;
            }

            if (refused != null)
            {
                SetEnabled(false);
                throw refused;
            }
        }

        /// <summary>Forgets the database after it was found unusable: its connection is closed for good.</summary>
        private void ResetState()
        {
            if (database is null)
                return;
            database.CloseForGood();
        }

        private FileSystem GetFileSystem() => fileSystem;

        /// <summary>Runs the statement that follows an upgrade (when it has one).</summary>
        private async Task RunPostUpgradeAsync(string statement)
        {
            if (string.IsNullOrWhiteSpace(statement))
                return;
            await database.RunWriteAsync(connection =>
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = statement;
                    command.ExecuteNonQuery();
                }
                return Task.CompletedTask;
            });
        }

        private sealed partial class MigrationSteps
        {
            internal SqliteDatabase3 Owner;

            /// <summary>Set when the database was below the current version, so the post-upgrade statement runs.</summary>
            internal bool completed;
        }

        private sealed class FileSystem
        {
            /// <summary>Deletes a database file once the connections on it are closed.</summary>
            internal void DeleteFile(string path)
            {
                ConnectionRegistry.CloseAll(path);
                SqliteConnection.ClearAllPools();
                if (File.Exists(path))
                    File.Delete(path);
            }
        }
    }
}
