using System.IO;
using Commands;
using Localization;

namespace Storage
{
    /// <summary>The names of the storage's own databases.</summary>
    public static class StoreNames
    {
        /// <summary>The catalogue database's file (under the databases folder): the session files, the alerts.</summary>
        public static string CatalogFile => StringTable.GetString785();

        /// <summary>The name of the shared in-memory database.</summary>
        public static string MemoryName => StringTable.GetString786();

        /// <summary>The name of a session's database file (in the session's own folder).</summary>
        public static string SessionFile => StringTable.GetString787();

        /// <summary>The catalogue database's path.</summary>
        public static string CatalogPath => Path.Combine(AppPaths.Root, StringTable.GetText2(), CatalogFile);
    }
}
