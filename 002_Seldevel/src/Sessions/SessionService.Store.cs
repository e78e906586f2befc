/*
 * The session store over the storage layer (005): a catalogue database lists each session's
 * database file, a RecordIndex keeps them per session id, and each open session is a RecordStore.
 * The ping server calls it by the names at the end of this file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using MagHubShared.SessionSyncState;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Settings;
using Storage;

namespace Sessions
{
    public partial class SessionService
    {
        private RecordIndex _index;
        private SqliteDatabase _catalog;
        private SqliteDatabase _memory;
        private AlertRepository _alerts;
        private readonly ConcurrentDictionary<string, RecordStore> _open = new ConcurrentDictionary<string, RecordStore>();
        private readonly List<ISessionSyncState> _syncStates = new List<ISessionSyncState>();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private int _retentionDays;
        private bool _online;

        private SessionService(AlertRepository alerts)
        {
            _alerts = alerts;
            _alertService = alerts;
        }

        /// <summary>
        /// Opens the store kept under the application's data folder (<see cref="Commands.AppPaths.Root"/>):
        /// the catalogue, the shared in-memory database, the index of session databases, and the alerts.
        /// </summary>
        public static async Task<SessionService> OpenAsync(SettingStorage storage = null)
        {
            SqliteDatabase catalog = await SqliteDatabase.OpenAsync(Storage.StoreNames.CatalogFile, string.Empty, true, ReadMode.Default, string.Empty);
            await SqliteDatabase3.MigrateAsync(catalog);
            SqliteDatabase memory = await SqliteDatabase.OpenAsync(Storage.StoreNames.MemoryName, Localization.StringTable.GetText1(), true, ReadMode.Primary, string.Empty);

            var service = new SessionService(new AlertRepository(catalog, null));
            service._catalog = catalog;
            service._memory = memory;
            service._storage = storage;
            service._index = await RecordIndex.CreateAsync(catalog, memory, service._stop.Token,
                (database, error) => { service.Failed?.Invoke(error); return Task.CompletedTask; },
                () => new Storage.IConnection.SessionContext(string.Empty));
            return service;
        }

        public IAlertService Options => GetOptions();

        public ISquadService Diagnostics => GetDiagnostics();

        /// <summary>The session's store, opened once and kept while the service runs.</summary>
        private async Task<RecordStore> GetStoreAsync(string sessionId)
        {
            if (_open.TryGetValue(sessionId, out var store))
                return store;
            store = await RecordStore.LoadAsync(_index, sessionId);
            if (store == null)
                return null;
            return _open.GetOrAdd(sessionId, store);
        }

        private async Task<string[]> GetSessionIdsAsync()
        {
            var ids = new HashSet<string>(await _index.GetTokensAsync());
            foreach (var id in _open.Keys)
                ids.Add(id);
            return ids.Where(x => !string.IsNullOrEmpty(x)).ToArray();
        }

        private static SessionSnapshot ToSnapshot(SessionInfo info, RecordStore store)
        {
            return new SessionSnapshot
            {
                SessionID = info.SessionID,
                Name = string.IsNullOrEmpty(info.Title) ? info.Target : info.Title,
                Target = info.Target,
                Mode = store.GetMode(),
                PersistenceMode = store.GetPersistenceMode(),
                DynamicDnsMode = store.GetDnsMode(),
                HubSentinelID = store.GetTag() ?? string.Empty,
                FirstSampleTime = info.FirstSampleTime,
                LastSampleTime = info.LastSampleTime,
                SampleCount = info.SampleCount,
            };
        }

        private async Task<ISessionSnapshot> BuildSnapshotAsync(string sessionId)
        {
            var store = await GetStoreAsync(sessionId);
            if (store == null)
                return null;
            return ToSnapshot(await store.GetInfoAsync(), store);
        }

        public async Task<ISessionSnapshot[]> ListAllSnapshotsAsync()
        {
            var snapshots = new List<ISessionSnapshot>();
            foreach (var id in await GetSessionIdsAsync())
            {
                var snapshot = await BuildSnapshotAsync(id);
                if (snapshot != null)
                    snapshots.Add(snapshot);
            }
            return snapshots.ToArray();
        }

        public async Task<byte[]> ExportArchive()
        {
            using (var output = new MemoryStream())
            {
                using (var archive = new ZipArchive(output, ZipArchiveMode.Create, true))
                {
                    foreach (var id in await GetSessionIdsAsync())
                    {
                        var file = await FindSessionFileAsync(id);
                        if (string.IsNullOrEmpty(file) || !File.Exists(file))
                            continue;
                        var entry = archive.CreateEntry(Path.GetFileName(Path.GetDirectoryName(file)) + "/" + Path.GetFileName(file));
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var target = entry.Open())
                            await source.CopyToAsync(target);
                    }
                }
                return output.ToArray();
            }
        }

        public async Task DeleteSession(string sessionId)
        {
            var store = await GetStoreAsync(sessionId);
            if (store == null)
                return;
            _open.TryRemove(sessionId, out _);
            await store.DeleteAsync();
            Changed?.Invoke(new List<string> { sessionId });
        }

        public Task MarkSynced(IEnumerable<string> sessionIds, string target)
        {
            foreach (var id in sessionIds)
            {
                if (_open.TryGetValue(id, out var store))
                    store.SetLastSyncTicks(Utils.Clock.UtcNow.Ticks);
            }
            return Task.WhenAll(sessionIds.Select(async id =>
            {
                if (_open.TryGetValue(id, out var store))
                    await store.Save();
            }));
        }

        private async Task<string> FindSessionFileAsync(string sessionId)
        {
            var store = await GetStoreAsync(sessionId);
            return store == null ? null : (await store.GetInfoAsync()).FilePath;
        }

        private async Task<ICollectorOptions> CreateStoreAsync(string sessionId, string name, string title, string source, long startTicks, long endTicks, CollectorMode mode, bool pinned, bool readOnly, long ownerId)
        {
            var store = await RecordStore.CreateAsync(_index, _memory, sessionId, name, mode, pinned);
            store.SetConnectionStatus(title);
            if (!string.IsNullOrEmpty(source))
                store.SetTag(source);
            _open[sessionId] = store;
            Opened?.Invoke(sessionId);
            return store;
        }

        private void DisposeStore()
        {
            _stop.Cancel();
            foreach (var store in _open.Values)
                store.ResetAsync().Wait();
            _open.Clear();
            _index?.Dispose();
        }

        #region the names the ping server uses (sessionStore)

        public Task<long> CountAsync(string sessionId, CancellationToken token) => GetSessionSize(sessionId, token);

        public Task<ICollectorOptions> CreateSessionAsync(string sessionId, string name, string title = "", string source = "", long startTicks = 0L, long endTicks = 0L, CollectorMode mode = CollectorMode.Local, bool pinned = false, bool readOnly = false, long ownerId = 0L)
            => CreateSession(sessionId, name, title, source, startTicks, endTicks, mode, pinned, readOnly, ownerId);

        public Task<ISessionSnapshot> GetSnapshotAsync(string sessionId) => GetSnapshot(sessionId);

        public Task<ISessionSnapshot[]> GetSnapshotsAsync() => ListAllSnapshots();

        public Task<bool> CheckAvailableAsync() => HasActiveSession();

        public Task StartSessionAsync(int retentionDays) => SetRetentionDays(retentionDays);

        public Task<string> GetSessionDataAsync(string sessionId) => FindSessionFile(sessionId);

        public Task<DateTimeRange> GetReferenceDateTime(string sessionId) => GetDateRange(sessionId);

        public Task<ISessionSnapshot[]> LoadAllSnapshotSessions(string hubSentinelId) => ListSnapshots(hubSentinelId);

        #endregion
    }
}
