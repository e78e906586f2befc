using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Storage
{
    /// <summary>
    /// The file connections the storage has created and not yet closed, so they can all be closed
    /// at shutdown (and a file deleted once nothing holds it).
    /// </summary>
    public static class ConnectionRegistry
    {
        private static readonly HashSet<SqliteConnection> connections = new HashSet<SqliteConnection>();

        public static void Register(SqliteConnection connection)
        {
            lock (connections)
                connections.Add(connection);
            connection.Disposed += (sender, args) => Unregister(connection);
        }

        public static void Unregister(SqliteConnection connection)
        {
            lock (connections)
                connections.Remove(connection);
        }

        /// <summary>The registered connections that are open, on the given file or on any when null.</summary>
        public static SqliteConnection[] GetOpen(string dataSource = null)
        {
            lock (connections)
                return connections.Where(c => c.State != ConnectionState.Closed && (dataSource == null || c.DataSource == dataSource)).ToArray();
        }

        /// <summary>Closes the registered connections on the given file, or all when null.</summary>
        public static void CloseAll(string dataSource = null)
        {
            foreach (SqliteConnection connection in GetOpen(dataSource))
                connection.Close();
        }
    }
}
