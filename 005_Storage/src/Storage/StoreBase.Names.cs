/*
 * The names the store subclasses (Commands/*, Seldevel.Persistence.Sqlite.*) and the storage
 * classes use for StoreBase's members: each forwards to the member StoreBase.cs defines.
 */
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Storage
{
    public abstract partial class StoreBase
    {
        protected SqliteCommand command
        {
            get { return Command; }
            set { Command = value; }
        }

        protected SqliteConnection connection
        {
            get { return Connection; }
            set { Connection = value; }
        }

        /// <summary>True when the store was opened to use its prefix (secondary database) text.</summary>
        protected bool hasPrefixSql => UseDefaultCommandText && !string.IsNullOrWhiteSpace(BuildPrefixSql());

        /// <summary>Runs the command and reads its rows.</summary>
        public virtual IRecordReader Prepare()
        {
            return ExecuteReader();
        }

        public IRecordReader GetReader()
        {
            return Prepare();
        }

        public int ExecuteNonQuery()
        {
            return Execute();
        }

        public object ExecuteScalar()
        {
            return ExecuteScalar2();
        }

        /// <summary>Opens the store on a connection (<see cref="Open"/>).</summary>
        public void A(SqliteConnection connection, bool useDefaultCommandText)
        {
            Open(connection, useDefaultCommandText);
        }

        /// <summary>Runs the command inside a transaction (<see cref="SetTransaction"/>).</summary>
        public void A(SqliteTransaction transaction)
        {
            SetTransaction(transaction);
        }

        /// <summary>Executes the command (<see cref="Execute"/>).</summary>
        public int D()
        {
            return Execute();
        }

        /// <summary>Reads the command's single value (<see cref="ExecuteScalar2"/>).</summary>
        public object d()
        {
            return ExecuteScalar2();
        }
    }
}
