/*
 * SqliteDatabase: (re)opening the connection before each use, and the short names the session
 * store uses for LoadAsync and RunWriteAsync.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Commands;
using Localization;
using Microsoft.Data.Sqlite;

namespace Storage
{
    public partial class SqliteDatabase
    {
        private bool schemaCreated;

        /// <summary>
        /// Makes the connection usable: a file database gets a connection when it has none (after
        /// the idle sweep closed it) and is opened; the shared in-memory database gets its tables on
        /// its first opening. Returns false when the database can't be used (a read-only file that
        /// doesn't exist, or a failure to open).
        /// </summary>
        internal async Task<bool> CheckExpiredAsync(DateTime now)
        {
            if (parent is {})
                return await parent.CheckExpiredAsync(now);

            bool inMemory = GetScope() == StringTable.GetText1();
            SqliteConnection current = GetConnection();
            if (current is null)
            {
                if (inMemory)
                    return false;

                bool writable = GetMode() == ReadMode.Default && !IsReadOnly();
                if (!writable && !File.Exists(GetFilePath()))
                    return false;
                current = AppPaths.a(GetFilePath(), writable);
                SetConnection(current);
            }

            try
            {
                if (current.State == ConnectionState.Broken)
                    current.Close();
                if (current.State == ConnectionState.Closed)
                    await current.OpenAsync();
            }
            catch (SqliteException)
            {
                return false;
            }

            if (inMemory && !schemaCreated)
            {
                schemaCreated = true;
                // The tables are RecordStore's statics: make sure its static constructor has run.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(RecordStore).TypeHandle);
                SqliteHelper.InsertGroups(current, RecordStore.GroupColumns);
                SqliteHelper.InsertRecords(current, RecordStore.ColumnFormats);
                SqliteHelper.PurgeOlderThan(current, RecordStore.DefaultRetryDelay);
                SqliteHelper.CreateSchema(current);
            }

            SetTimestamp(now);
            return current.State == ConnectionState.Open;
        }

        /// <summary>Closes the connection and drops the stores (the database is not used again).</summary>
        internal void CloseForGood() => CloseConnection(true);

        /// <summary>A store of this database (<see cref="LoadAsync{T}"/>).</summary>
        public Task<T> B<T>(bool n = true) where T : StoreBase => LoadAsync<T>(n);

        /// <summary>Runs a write (<see cref="RunWriteAsync(Func{SqliteConnection, Task})"/>).</summary>
        public Task A(Func<SqliteConnection, Task> n) => RunWriteAsync(n);

        /// <summary>
        /// Removes a session's rows from this (in-memory) database: its sample sets and its routes.
        /// </summary>
        public Task A(long sessionId)
        {
            return RunWriteAsync(connection =>
            {
                using (var transaction = connection.BeginTransaction())
                using (var command = connection.CreateCommand())
                {
                    command.Parameters.AddWithValue(StringTable.GetString491(), sessionId);
                    command.CommandText = StringTable.GetString802();
                    command.ExecuteNonQuery();
                    command.CommandText = StringTable.GetString803();
                    command.ExecuteNonQuery();
                    transaction?.Commit();
                }
                return Task.CompletedTask;
            });
        }
    }
}
