/*
 * Manages scan sessions behind the ISessionService interface: several public methods forward to
 * asynchronous helpers, and others look up a session store by id and then read from it. A missing
 * store is not an error here; lookups fall back to an empty SessionInfo, a size of zero or a null
 * session. Sync states live in a collection guarded by locking on that collection, so a copy and
 * an add never run at the same time. Failure, open, close and change events are reached through
 * Add/Remove pairs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using DataCollection;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Settings;
using MagHubShared.SessionSyncState;

namespace Sessions
{
    public partial class SessionService : ISessionService, IDisposable
    {
        private event Action<Exception> Failed;
        public event MessageHandler Opened;
        public event MessageHandler Closed;
        public event AsyncListHandler Changed;
        private SettingStorage _storage;
        private readonly IAlertService _alertService;
        private readonly ISquadService _squadService;

        public void AddFailed(Action<Exception> handler)
        {
            Failed += handler;
        }

        public void RemoveFailed(Action<Exception> handler)
        {
            Failed -= handler;
        }

        public void AddOpened(MessageHandler handler)
        {
            Opened += handler;
        }

        public void RemoveOpened(MessageHandler handler)
        {
            Opened -= handler;
        }

        public void AddClosed(MessageHandler handler)
        {
            Closed += handler;
        }

        public void RemoveClosed(MessageHandler handler)
        {
            Closed -= handler;
        }

        public void AddChanged(AsyncListHandler handler)
        {
            Changed += handler;
        }

        public void RemoveChanged(AsyncListHandler handler)
        {
            Changed -= handler;
        }

        /// <summary>
        /// Forwards every argument unchanged and in the same order; the defaults describe a local
        /// collector that is not started, with zero start, end and flow age.
        /// </summary>
        public Task<ICollectorOptions> CreateSession(string sessionName, string collectorApi, string collectorApiSub = "", string collectorApiSubLast = "", long startTimeTicks = 0L, long endTimeTicks = 0L, CollectorMode collectorMode = CollectorMode.Local, bool linuxApi = false, bool startCollector = false, long flowMaxAge = 0L)
        {
            return CreateStoreAsync(sessionName, collectorApi, collectorApiSub, collectorApiSubLast, startTimeTicks, endTimeTicks, collectorMode, linuxApi, startCollector, flowMaxAge);
        }

        public Task<string> FindSessionFile(string sessionId)
        {
            return FindSessionFileAsync(sessionId);
        }

        public void Dispose()
        {
            DisposeStore();
        }

        /// <summary>
        /// True if at least one open session reports IsEnabled; with no open sessions Any returns
        /// false. The answer is computed synchronously and wrapped in a completed task.
        /// </summary>
        public Task<bool> HasActiveSession()
        {
            return Task.FromResult(_open.Values.Any(x => x.IsEnabled()));
        }

        public Task<ISessionSnapshot[]> ListAllSnapshots()
        {
            return ListAllSnapshotsAsync();
        }

        public Task<ISessionSnapshot> GetSnapshot(string sessionId)
        {
            return BuildSnapshotAsync(sessionId);
        }

        public ISessionSyncState[] GetSyncStatesFor(string destinationInstanceName)
        {
            // Copies the collection while holding the lock, so the caller can enumerate the
            // returned array while SaveSyncState keeps adding.
            lock (_syncStates) return _syncStates.ToArray();
        }

        public Task SaveSyncState(ISessionSyncState syncState)
        {
            // Takes the same lock as GetSyncStatesFor, so an add never overlaps a copy; nothing
            // here checks for a state already present.
            lock (_syncStates) _syncStates.Add(syncState);
            return Task.CompletedTask;
        }

        public async Task<ISessionSnapshot[]> ListSnapshots(string destinationInstanceName)
        {
            // Keeps only snapshots whose HubSentinelID equals the name under ordinal,
            // case-sensitive comparison, so "Hub1" does not match "hub1".
            return (await ListAllSnapshotsAsync()).Where(x => x.HubSentinelID == destinationInstanceName).ToArray();
        }

        public async Task<SessionInfo> LoadSessionInfo(string sessionId)
        {
            var store = await GetStoreAsync(sessionId);
            // An unknown id yields a SessionInfo carrying only that id, with every other member at
            // its default, instead of null.
            return store == null ? new SessionInfo { SessionID = sessionId } : await store.GetInfoAsync();
        }

        public Task SetRetentionDays(int days)
        {
            // Stored as given, with no range check, so zero or negative values pass through.
            _retentionDays = days;
            return Task.CompletedTask;
        }

        public Task<string[]> GetSessionNames()
        {
            return GetSessionIdsAsync();
        }

        public async Task<ICollectorOptions> OpenSession(string sessionId, bool refresh)
        {
            var store = await GetStoreAsync(sessionId);
            // Reloads only when the store exists and the caller asks for it; an unknown id returns
            // null whatever refresh is.
            if (store != null && refresh)
                await store.ReloadAsync();
            return store;
        }

        public async Task<long> GetSessionSize(string sessionId, CancellationToken ct)
        {
            var store = await GetStoreAsync(sessionId);
            // A session that cannot be found counts as size 0.
            return store == null ? 0L : await store.CountItems();
        }

        public SettingStorage GetStorage()
        {
            return _storage;
        }

        public void SetStorage(SettingStorage value)
        {
            _storage = value;
        }

        public async Task<DateTimeRange> GetDateRange(string sessionId)
        {
            var info = await LoadSessionInfo(sessionId);
            // For an unknown id both ends are the default times, because LoadSessionInfo returns
            // an empty info rather than failing.
            return new DateTimeRange(info.FirstSampleTime, info.LastSampleTime);
        }

        public void SetOnline(bool online)
        {
            _online = online;
        }

        public async Task<string> GetSessionLabel(string sessionId)
        {
            var info = await LoadSessionInfo(sessionId);
            // Prefers Title; if it is null or empty, falls back to Target, and to an empty string
            // when Target is null too. Example: Title "" and Target "hostA" gives "hostA"; Title
            // "Lab" gives "Lab".
            return string.IsNullOrEmpty(info.Title) ? info.Target ?? string.Empty : info.Title;
        }

        /// <summary>
        /// Returns the alert service under this name, while GetDiagnostics below returns the squad
        /// service.
        /// </summary>
        public IAlertService GetOptions()
        {
            return _alertService;
        }

        public ISquadService GetDiagnostics()
        {
            return _squadService;
        }

        public SessionService()
        {
        }
    }
}
