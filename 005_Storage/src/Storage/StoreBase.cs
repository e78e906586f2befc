/*
 * Wraps one SqliteCommand per store: Open attaches it to a connection, sets its text from
 * ResolveCommandText and then calls the subclass's Prepare, after which Execute, ExecuteScalar2
 * and the reader methods run it. The shared Command field is disposed and cleared when the
 * connection reports Closed or on Dispose, so every execution needs an Open after that point.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Commands;
using Localization;


namespace Storage
{
    public abstract partial class StoreBase : IDisposable
    {
        #region variables declaration
        protected SqliteCommand Command;

        protected bool IsDisposed;

        protected SqliteConnection Connection;

        protected bool UseDefaultCommandText;
        #endregion

        protected abstract string BuildCommandText();

        protected virtual string BuildPrefixSql()
        {
            return StringTable.GetText70();
        }

        protected abstract void BindParameters();

        public virtual void Open(SqliteConnection connection, bool useDefaultCommandText = false)
        {
            Connection = connection;
            // Subscribing lets the store drop its command when this connection closes.
            Connection.StateChange += OnConnectionStateChange;
            UseDefaultCommandText = useDefaultCommandText;
            Command = Connection.CreateCommand();
            Command.CommandText = ResolveCommandText();
            // Runs last so subclass setup sees the command and its text already in place, for
            // example to add parameters.
            BindParameters();
        }
        protected string ResolveCommandText()
        {
            // Default text is used only when requested and non-blank; otherwise, including when
            // DefaultSql returns null or whitespace, GetSql supplies the text.
            if (UseDefaultCommandText)
            {
                if (!string.IsNullOrWhiteSpace(BuildPrefixSql()))
                    return BuildPrefixSql();
            }

            return BuildCommandText();
        }

        void OnConnectionStateChange(object sender, StateChangeEventArgs args)
        {
            if (args.CurrentState == ConnectionState.Closed)
            {
                Command?.Dispose();
                Command = null;
            }
        }
        public void SetTransaction(SqliteTransaction transaction)
        {
            Command.Transaction = transaction;
        }

        protected SqliteParameter AddParameter(string name, DbType type)
        {
            SqliteParameter parameter = Command.CreateParameter();
            parameter.DbType = type;
            parameter.ParameterName = name;
            Command.Parameters.Add(parameter);
            // Returned so the caller can set its Value before each execution.
            return parameter;
        }

        public virtual int Execute()
        {
            return Command.ExecuteNonQuery();
        }

        public virtual IRecordReader ExecuteReader()
        {
            return new SqliteResultReader(Command.ExecuteReader(), this);

        }
        public virtual async Task<IRecordReader> ExecuteReaderAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return new SqliteResultReader(await Command.ExecuteReaderAsync(cancellationToken), this);
        }
        public object ExecuteScalar2()
        {
            return Command.ExecuteScalar();
        }

        public void Dispose()
        {
            // The flag makes repeated calls, including the one from the finalizer, do nothing.
            if(!IsDisposed)
            {
                IsDisposed = true;
                Command?.Dispose();
                Command = null;
                GC.SuppressFinalize(this);
            }
        }
        ~StoreBase()
        {
            Dispose();
        }
    }
}
