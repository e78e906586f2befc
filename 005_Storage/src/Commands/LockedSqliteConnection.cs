/*
 * Wraps a SQLite connection so that creating commands, beginning a transaction and closing all
 * take one per-instance lock, and registers each new connection with the storage registry. At most
 * one transaction is opened through it at a time, and Close disposes any open one first.
 */
using Microsoft.Data.Sqlite;
using System.Data.Common;
using Commands;

namespace Commands
{
    public class LockedSqliteConnection : SqliteConnection
    {
        private object syncRoot = new object();
        public LockedSqliteConnection(string connectionString) : base(connectionString)
        {
            Storage.ConnectionRegistry.Register(this);
        }

        public override SqliteCommand CreateCommand()
        {
            lock (syncRoot) { return base.CreateCommand(); }
        }

        public override SqliteTransaction BeginTransaction(System.Data.IsolationLevel isolationLevel)
        {
            // A second request while a transaction is open returns null instead of a new
            // transaction, so callers must check for null.
            lock (syncRoot) { return Transaction != null ? null : base.BeginTransaction(isolationLevel); }
        }

        public override void Close()
        {
            lock (syncRoot)
            {
                if (Transaction != null)
                {
                    Transaction.Dispose();
                    Transaction = null;
                }
                base.Close();
            }
        }

        public SqliteTransaction CurrentTransaction()
        {
            return Transaction;
        }
    }
}
