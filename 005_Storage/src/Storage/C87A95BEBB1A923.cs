/*
 * Brings a SQLite database file up to the schema version this code expects, and tears it down when
 * it is unusable or no longer needed. OpenAndMigrate creates a MigrationSteps object that points
 * back at its owner and runs its ExecuteAsync through the database's write path. When the steps
 * report that an upgrade happened, it follows with a post-upgrade call. ExecuteAsync reads the
 * stored version and a validity flag, then walks numbered blocks in ascending order, each in its
 * own transaction, so a database at any older version passes through every later step. An unusable
 * or corrupted file leads to the feature being switched off, owner state reset and the file
 * deleted, while CloseDatabase releases the handle and clears the shared database field.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Data.Sqlite;

using Commands;
using Localization;

namespace Storage
{
    public partial class SqliteDatabase3
    {
        private sealed partial class MigrationSteps
        {
            /// <summary>
            /// Runs on the connection handed in by the owner's write path and reports through the
            /// completed field whether any upgrade was needed. The steps are cumulative guards, not
            /// a switch: a stored version of 5 skips the first four blocks, then runs every block
            /// from the version &lt; 6 one onward, raising the local version after each commit. The
            /// local variable only steers which blocks run in this call.
            /// </summary>
            internal async Task ExecuteAsync(SqliteConnection connection)
            {
                int version;
                bool isValid;
                // Both probes share one command, with only CommandText changing between them, so
                // they run one after the other on the same connection.
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = StringTable.GetString455();
                    // Convert.ToInt32 turns a null scalar into 0, so a query that returns no row
                    // reads as version 0 and, on a valid database, falls into every migration
                    // block.
                    version = Convert.ToInt32(command.ExecuteScalar());
                    command.CommandText = StringTable.GetString689();
                    // Convert.ToBoolean of a null scalar gives false, so a validity query that
                    // returns no row is treated as an invalid database.
                    isValid = Convert.ToBoolean(command.ExecuteScalar());
                }

                // An invalid database is not migrated: the feature is switched off, owner state is
                // reset, and the method returns before completed is set, leaving it at the false
                // value OpenAndMigrate wrote.
                if (!isValid)
                {
                    // The path is captured before SetEnabled and ResetState run, and the delete
                    // below uses this captured value.
                    string filePath = Owner.database.GetFilePath();
                    SqliteDatabase3.SetEnabled(false);
                    Owner.ResetState();
                    // The file is deleted only when the version read is zero or more; with a
                    // version of -1 the feature is still disabled and state reset, but the file
                    // stays in place.
                    if (version >= 0)
                    {
                        Owner.GetFileSystem().DeleteFile(filePath);
                    }

                    return;
                }

                // A file whose version is above what this code supports stops the whole run with
                // an exception carrying both numbers, and no block runs.
                if (version > CurrentSchemaVersion)
                {
                    throw new SchemaVersionException(string.Format(StringTable.GetString690(), version, CurrentSchemaVersion));
                }

                // Set before any step runs, so it is true whenever the stored version was below
                // CurrentSchemaVersion, even if a later block throws. Equal versions give false
                // and skip the post-upgrade call.
                completed = version < CurrentSchemaVersion;
                if (version < 2)
                {
                    // Each block opens its own transaction and commits it before the next block
                    // starts. If a statement throws, disposing the uncommitted transaction rolls
                    // back only this block, earlier blocks stay committed, and the remaining
                    // blocks do not run.
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString691();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString692();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString693();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        // Raised only after Commit, so the next guard moves past this block only
                        // when it finished.
                        version = 2;
                    }
                }

                if (version < 3)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString694();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString695();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString696();
                        // The ids are collected first and the reader is disposed before the same
                        // command object gets new text; Microsoft.Data.Sqlite does not allow
                        // changing a command's text while its own reader is still open.
                        List<int> appliedIds = new List<int>();
                        using (SqliteDataReader reader = await command.ExecuteReaderAsync())
                        {
                            while (reader.Read())
                            {
                                int id = reader.GetInt32(0);
                                appliedIds.Add(id);
                            }
                        }

                        // Each id gets its own execution bound to a fresh GUID string and that id.
                        // Clearing after each run keeps exactly one pair in the collection: two
                        // ids give two executions with two different GUIDs.
                        foreach (int id in appliedIds)
                        {
                            command.CommandText = StringTable.GetString697();
                            command.Parameters.AddWithValue(StringTable.GetText14(), Guid.NewGuid().ToString());
                            command.Parameters.AddWithValue(StringTable.GetText18(), id);
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }

                        // Runs only after every per-id update, inside the same transaction.
                        command.CommandText = StringTable.GetString698();
                        command.ExecuteNonQuery();

                        transaction?.Commit();
                        version = 3;
                    }
                }

                if (version < 4)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString699();
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        command.CommandText = StringTable.GetString700();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 4;
                    }
                }

                if (version < 5)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString701();
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        command.CommandText = StringTable.GetString702();
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        command.CommandText = StringTable.GetString703();
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        command.CommandText = StringTable.GetString704();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 5;
                    }
                }

                if (version < 6)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString705();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString706();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString707();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 6;
                    }
                }

                if (version < 7)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString708();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString709();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 7;
                    }
                }

                if (version < 8)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        // Unlike the version 3 block, updates go through a second command, so rows
                        // are rewritten while the reader is still open on the same connection and
                        // transaction.
                        command.CommandText = StringTable.GetString710();
                        using (SqliteDataReader reader = await command.ExecuteReaderAsync())
                        using (SqliteCommand updateCommand = connection.CreateCommand())
                        {
                            updateCommand.CommandText = StringTable.GetString711();
                            while (reader.Read())
                            {
                                int id = reader.GetInt32(0);
                                string original = reader.GetString(1);
                                // Both replacements are applied in order to the same text, so the
                                // second sees the output of the first. A row is written back only
                                // when the text actually changed; a value containing neither
                                // search string causes no update.
                                string updated = original;
                                updated = updated.Replace(StringTable.GetString712(), StringTable.GetString713());
                                updated = updated.Replace(StringTable.GetString714(), StringTable.GetString715());
                                if (updated != original)
                                {
                                    // Parameters are added per changed row and cleared after
                                    // execution, so each update binds only that row's new text and
                                    // id.
                                    updateCommand.Parameters.AddWithValue(StringTable.GetText34(), updated);
                                    updateCommand.Parameters.AddWithValue(StringTable.GetText18(), id);
                                    updateCommand.ExecuteNonQuery();
                                    updateCommand.Parameters.Clear();
                                }
                            }
                        }

                        command.CommandText = StringTable.GetString716();
                        command.ExecuteNonQuery();

                        transaction?.Commit();
                        version = 8;
                    }
                }

                if (version < 9)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        // One statement is built per entry of ColumnsByTable, formatting the
                        // template with the table name as argument 0 and the column names joined
                        // by a separator as argument 1. A table with three columns thus yields one
                        // statement listing all three.
                        foreach (KeyValuePair<string, string[]> entry in SqliteDatabase3.ColumnsByTable)
                        {
                            command.CommandText = string.Format(StringTable.GetText76(), entry.Key, string.Join(StringTable.GetText68(), entry.Value));
                            command.ExecuteNonQuery();
                        }

                        // Runs once, after the per-table statements, within the same transaction.
                        command.CommandText = StringTable.GetString717();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 9;
                    }
                }

                if (version < 10)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString718();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString719();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 10;
                    }
                }

                if (version < 11)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString720();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 11;
                    }
                }

                if (version < 12)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString721();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 12;
                    }
                }

                if (version < 13)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString722();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString723();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 13;
                    }
                }

                if (version < 14)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString724();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString725();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString726();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString727();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString728();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString729();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString730();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 14;
                    }
                }

                if (version < 15)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString731();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString732();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString733();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString734();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString735();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 15;
                    }
                }

                if (version < 16)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString736();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString737();
                        command.ExecuteNonQuery();
                        transaction?.Commit();

                        version = 16;
                    }
                }

                // Runs whenever the numbered blocks left version below CurrentSchemaVersion.
                // Version is not raised here because nothing reads it after this block.
                if (version < CurrentSchemaVersion)
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.GetString738();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.GetString739();
                        command.ExecuteNonQuery();
                        transaction?.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Opening entry point: wires the steps to this owner, skips all work when the feature is
        /// disabled, and turns a failure carrying a corruption code into disabling, resetting and
        /// deleting the file.
        /// </summary>
        private async Task OpenAndMigrate()
        {
            MigrationSteps migrationSteps = new MigrationSteps();
            // Set before the enabled check; ExecuteAsync reads Owner on its invalid-database path
            // for the path lookup, reset and delete.
            migrationSteps.Owner = this;
            if (!SqliteDatabase3.IsEnabled())
            {
                return;
            }

            try
            {
                // Reset so that a run ending on the invalid-database path, or throwing before
                // completed is set, reports no upgrade.
                migrationSteps.completed = false;
                await database.RunWriteAsync(migrationSteps.ExecuteAsync);
                if (migrationSteps.completed)
                {
                    // Called only after the whole write has returned without throwing, so it
                    // follows every committed block.
                    await RunPostUpgradeAsync(StringTable.GetString437());
                }
            }
            catch (Exception ex)
            {
                // Only the inner exception is examined. A SqliteException there whose code is a
                // key in the corruption-code map triggers the reset; any other exception is caught
                // and the method returns with nothing further done.
                SqliteException sqliteException = ex.InnerException as SqliteException;
                if (sqliteException != null && AppPaths.GetCorruptionErrorCodes().ContainsKey(sqliteException.SqliteErrorCode))
                {
                    // Same sequence as the invalid-database path in ExecuteAsync, except that here
                    // the file is deleted without a version check.
                    string filePath = database.GetFilePath();
                    SqliteDatabase3.SetEnabled(false);
                    ResetState();
                    GetFileSystem().DeleteFile(filePath);
                }
            }
        }

        private async Task CloseDatabase()
        {
            // Close2(false) runs and the field is cleared while the scope handle is held, and the
            // handle is disposed afterwards. Later uses of database in this class see null.
            using (SqliteDatabase.ScopedHandle handle = await database.EnterScopeAsync())
            {
                handle.Close2(false);
                database = null;
            }
        }
    }

    /// <summary>
    /// Plain data holder grouping a revision number, a list of database objects and a label; the
    /// fields are public and mutable and are not checked.
    /// </summary>
    public class SyncBatch
    {
        public long Revision;

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add to it directly.
        /// </summary>
        public List<SqliteDatabase> Items = new System.Collections.Generic.List<SqliteDatabase>();

        /// <summary>
        /// Starts non-null, so string operations on it need no null check.
        /// </summary>
        public string Label = string.Empty;
    }
}
