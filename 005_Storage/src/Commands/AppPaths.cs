using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Commands
{
    /// <summary>
    /// Where the storage keeps its databases: the application's data folder ($SELDEVEL_SETTINGS_DIR
    /// or "Seldevel" under the user's application-data folder, as the settings layer uses), which
    /// tests may move with <see cref="SetRoot"/>; and the connections opened on its files.
    /// </summary>
    public static class AppPaths
    {
        private static string root;

        /// <summary>The data folder.</summary>
        public static string Root => root ?? Seldevel.Settings.SettingStorage.DefaultFolder;

        /// <summary>The data folder (<see cref="Root"/>).</summary>
        public static string BkE => Root;

        /// <summary>Moves the data folder (null goes back to the default).</summary>
        public static void SetRoot(string folder) => root = folder;

        /// <summary>
        /// A connection (not yet open) on a database file; a writable one creates the file and its folder.
        /// </summary>
        public static SqliteConnection CreateConnection(string path, bool writable)
        {
            if (writable)
            {
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
            }

            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Mode = writable ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadOnly,
                Cache = SqliteCacheMode.Private,
                Pooling = false,
            };
            return new LockedSqliteConnection(builder.ConnectionString);
        }

        /// <summary>A connection on a database file (<see cref="CreateConnection"/>).</summary>
        public static SqliteConnection a(string path, bool writable) => CreateConnection(path, writable);

        /// <summary>The SQLite result codes that mean the file is not a usable database.</summary>
        public static IReadOnlyDictionary<int, bool> GetCorruptionErrorCodes() => CorruptionErrorCodes;

        private static readonly Dictionary<int, bool> CorruptionErrorCodes = new Dictionary<int, bool>
        {
            { 11, true }, // SQLITE_CORRUPT
            { 26, true }, // SQLITE_NOTADB
        };
    }
}
