using System;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using DataCollection;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace Sessions
{
    public class SessionService : ISessionService, IDisposable
    {
        private event Action<Exception> Failed;
        private event MessageHandler Opened;
        private event MessageHandler Closed;
        private event AsyncListHandler Changed;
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

        public Task<ICollectorOptions> CreateSession(string sessionName, string collectorApi, string collectorApiSub = "", string collectorApiSubLast = "", long startTimeTicks = 0L, long endTimeTicks = 0L, CollectorMode collectorMode = CollectorMode.Local, bool linuxApi = false, bool startCollector = false, long flowMaxAge = 0L)
        {
            var session = new ScanSession();
            session.SetName(sessionName);
            session.SetSource(collectorApi);
            session.SetKey(collectorApiSub);
            session.SetTitle(collectorApiSubLast);
            session.SetId(endTimeTicks);
            return Task.FromResult<ICollectorOptions>(session);
        }

        public Task<string> FindSessionFile(string sessionId)
        {
            return Task.FromResult<string>(null);
        }

        public void Dispose()
        {
        }

        public Task<bool> HasActiveSession()
        {
            return Task.FromResult(false);
        }

        public Task<ISessionSnapshot[]> ListAllSnapshots()
        {
            return Task.FromResult(new ISessionSnapshot[0]);
        }

        public Task<ISessionSnapshot> GetSnapshot(string sessionId)
        {
            return Task.FromResult<ISessionSnapshot>(null);
        }

        public ISessionSyncState[] GetSyncStatesFor(string destinationInstanceName)
        {
            return new ISessionSyncState[0];
        }

        public Task SaveSyncState(ISessionSyncState syncState)
        {
            return Task.CompletedTask;
        }

        public Task<ISessionSnapshot[]> ListSnapshots(string destinationInstanceName)
        {
            return Task.FromResult(new ISessionSnapshot[0]);
        }

        public Task<SessionInfo> LoadSessionInfo(string sessionId)
        {
            return Task.FromResult(new SessionInfo());
        }

        public Task SetRetentionDays(int days)
        {
            return Task.CompletedTask;
        }

        public Task<string[]> GetSessionNames()
        {
            return Task.FromResult(Array.Empty<string>());
        }

        public Task<ICollectorOptions> OpenSession(string sessionId, bool refresh)
        {
            return Task.FromResult<ICollectorOptions>(new ScanSession());
        }

        public Task<long> GetSessionSize(string sessionId, CancellationToken ct)
        {
            return Task.FromResult(0L);
        }

        public SettingStorage GetStorage()
        {
            return _storage;
        }

        public void SetStorage(SettingStorage value)
        {
            _storage = value;
        }

        public Task<DateTimeRange> GetDateRange(string sessionId)
        {
            return Task.FromResult(new DateTimeRange(DateTime.MinValue, DateTime.MaxValue));
        }

        public void SetOnline(bool online)
        {
        }

        public Task<string> GetSessionLabel(string sessionId)
        {
            return Task.FromResult(string.Empty);
        }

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
