using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Sessions
{
    public partial class SessionService
    {
        /// <summary>
        /// SQLite's integrity report of the session catalog: one line per problem found (a healthy
        /// database gives a single "ok" line). Empty when the store is not open.
        /// </summary>
        public async Task<string[]> CheckIntegrityAsync()
        {
            var catalog = _catalog;
            if (catalog == null)
                return new string[0];
            return await catalog.RunAsync(async connection =>
            {
                var lines = new List<string>();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "PRAGMA integrity_check";
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        while (await reader.ReadAsync())
                            lines.Add(reader.GetString(0));
                    }
                }
                return lines.ToArray();
            });
        }

        /// <summary>A copy of the session catalog file's bytes (read shared, so the open store is not disturbed); null when there is none.</summary>
        public async Task<byte[]> GetMasterFileCopyAsync()
        {
            var path = _catalog?.GetFilePath();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            using (var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var copy = new MemoryStream())
            {
                await source.CopyToAsync(copy);
                return copy.ToArray();
            }
        }
    }
}
