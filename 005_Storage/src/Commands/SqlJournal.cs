using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Commands
{
    /// <summary>Puts a statement queued for the background runner in one form: one line, single spaces, trimmed.</summary>
    public static class SqlFormatter
    {
        private static readonly Regex Whitespace = new Regex(@"\s+", RegexOptions.Compiled);

        public static string Format(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return string.Empty;
            return Whitespace.Replace(sql, " ").Trim();
        }
    }

    /// <summary>
    /// The statements the background runner has executed, newest last, up to <see cref="Capacity"/>.
    /// </summary>
    public class SqlJournal
    {
        public const int Capacity = 500;

        public static readonly SqlJournal Writer = new SqlJournal();

        private readonly LinkedList<(DateTime Time, string Sql)> entries = new LinkedList<(DateTime, string)>();

        public void Record(string sql)
        {
            lock (entries)
            {
                entries.AddLast((Utils.Clock.UtcNow, sql));
                while (entries.Count > Capacity)
                    entries.RemoveFirst();
            }
        }

        public (DateTime Time, string Sql)[] GetEntries()
        {
            lock (entries)
            {
                var copy = new (DateTime, string)[entries.Count];
                entries.CopyTo(copy, 0);
                return copy;
            }
        }
    }

    /// <summary>A statement to run once on the storage's catalogue database.</summary>
    public sealed class SqlStatement : IDisposable
    {
        private readonly string sql;
        private SqliteConnection connection;

        internal SqlStatement(string sql)
        {
            this.sql = sql;
        }

        public async Task<int> CreateCommandAndExecuteNonQueryAsync()
        {
            if (string.IsNullOrWhiteSpace(sql))
                return 0;
            if (connection == null)
            {
                connection = AppPaths.CreateConnection(Storage.StoreNames.CatalogPath, true);
                await connection.OpenAsync();
            }
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return await command.ExecuteNonQueryAsync();
            }
        }

        public void Dispose()
        {
            connection?.Dispose();
            connection = null;
        }
    }

    public static class SqlStatementExtensions
    {
        /// <summary>The statement, to run on the catalogue database.</summary>
        public static SqlStatement Db(this string sql) => new SqlStatement(sql);
    }
}
