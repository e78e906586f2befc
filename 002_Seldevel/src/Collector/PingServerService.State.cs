using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using Events;
using Remoting;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace Collector
{
    /// <summary>
    /// The ping server's state: the collector maps, the stores, the squad and summaries, the trace
    /// scheduler, the callbacks given by its owner, and the lookups and collector creation the other
    /// parts of the class call.
    /// </summary>
    public partial class PingServerService
    {
        /// <summary>The settings of the program (one per process; the collectors read it too).</summary>
        private static SettingStorage settingStorage;

        /// <summary>Local (and Magneto) collectors, by collector id.</summary>
        private readonly ConcurrentDictionary<string, CollectorService> collectorSessions = new ConcurrentDictionary<string, CollectorService>();

        /// <summary>Collectors run for a hub (this instance is a sentinel), by collector id.</summary>
        private readonly ConcurrentDictionary<string, CollectorService> legacySessions = new ConcurrentDictionary<string, CollectorService>();

        /// <summary>Every loaded collector of either kind, by collector id.</summary>
        private readonly ConcurrentDictionary<string, CollectorService> activeCollectors = new ConcurrentDictionary<string, CollectorService>();

        private ConcurrentDictionary<string, CollectorService> loadedCollectors => activeCollectors;

        private readonly ConcurrentDictionary<string, SemaphoreSlim> collectorLocks = new ConcurrentDictionary<string, SemaphoreSlim>();

        private readonly ConcurrentDictionary<string, SummarySession> summarySessions = new ConcurrentDictionary<string, SummarySession>();

        /// <summary>The "all targets" summary of the open squad; every new collector joins it.</summary>
        private SummarySession allTargetsSession;

        private SummarySession hostMonitor => allTargetsSession;

        private SummarySession routeManager => allTargetsSession;

        private readonly List<(CollectorService, DateTime?, DateTime?)> pendingCollectorSessions = new List<(CollectorService, DateTime?, DateTime?)>();

        private readonly SemaphoreSlim pendingSignal = new SemaphoreSlim(0, 1);

        private readonly ProgressAggregator progressTracker = new ProgressAggregator();

        private readonly bool aggregationEnabled = true;

        private const int MaxAggregationBucketSize = 1000;

        /// <summary>The trace scheduler and probe dispatcher the collectors share.</summary>
        private readonly MessageTypes transferQueue = new MessageTypes();

        private readonly CancellationTokenSource shutdown = new CancellationTokenSource();

        private ISquad activeSquad;

        private ISquad sentinelSquad;

        private SessionLock squadLock;

        /// <summary>The session store (005 storage, through the session service that opens it).</summary>
        private readonly Sessions.SessionService sessionStore;

        private Sessions.SessionService database => sessionStore;

        private readonly ISessionService sessionService;

        /// <summary>Squads, their sessions and summaries.</summary>
        private readonly SquadStore squadService;

        private SquadStore storage => squadService;

        private SquadStore persistence => squadService;

        private readonly Func<LicenseStatusMode> licenseStatusProvider;

        private readonly PP2ExportInfo exportSettings;

        private DataCollection.DataCollector dataCollector;

        private MagHubService hubService;

        /// <summary>The hub service (null while cloud connect is not set up).</summary>
        protected MagHubService HubService => hubService;

        private IDisposable aKX;

        private readonly Func<long?> legacySessionFileSizeProvider;

        private readonly Action<Exception> errorCallback;

        private readonly Action<Exception> exceptionCallback;

        private readonly Action shutdownCallback;

        /// <summary>
        /// Creates the ping server. <paramref name="transport"/> null serves it in process.
        /// </summary>
        public PingServerService(IServerTransport transport, SettingStorage settings, Sessions.SessionService store,
            ISessionService sessions, SquadStore squads, Func<LicenseStatusMode> licenseStatus,
            PP2ExportInfo exportInfo, Action<Exception> onError, Action shutdownRequested = null,
            Func<long?> legacySessionFileSize = null)
            : base(transport, typeof(IPingServer).Name, true)
        {
            settingStorage = settings ?? throw new ArgumentNullException(nameof(settings));
            sessionStore = store;
            sessionService = sessions;
            squadService = squads ?? new SquadStore(settings.Folder);
            licenseStatusProvider = licenseStatus ?? (() => LicenseStatusMode.CommunityTrial);
            exportSettings = exportInfo ?? new PP2ExportInfo();
            errorCallback = onError;
            exceptionCallback = onError;
            shutdownCallback = shutdownRequested;
            legacySessionFileSizeProvider = legacySessionFileSize;

            transferQueue.ErrorRaised += ex => errorCallback?.Invoke(ex);

            var configuration = settings.GetServerConfiguration(null);
            if (configuration != null)
            {
                SetServerConfigurationId(configuration.ID);
                SetTraceInterval(configuration.Engine.TraceInterval);
            }

            RegisterHostStatDefs(Seldevel.Model.HostStatDef.CreateDefaults());

            _ = Task.Run(ProcessAggregationQueueAsync);
            dataCollector = new DataCollection.DataCollector(shutdown, ForwardError, GetLicenseStatus, GetAllCollectors);
        }

        #region Settings accessors (one settings store under the names the parts use)

        public static SettingStorage d() => settingStorage;

        public static SettingStorage GetPersistence() => settingStorage;

        public static SettingStorage GetSettingsStore() => settingStorage;

        public static SettingStorage SettingsProvider() => settingStorage;

        public static SettingStorage GetSettingsManager() => settingStorage;

        public static SettingStorage GetSettingsProvider() => settingStorage;

        public static SettingStorage GetController() => settingStorage;

        public static SettingStorage GetConfigurationStore() => settingStorage;

        public static SettingStorage ServerConfiguration() => settingStorage;

        private MagHubService B() => hubService;

        private Func<LicenseStatusMode> LicenseStatusModeProvider() => licenseStatusProvider;

        private Func<LicenseStatusMode> GetLicenseStatusProvider() => licenseStatusProvider;

        private SquadStore GetSquadRepository() => squadService;

        #endregion

        #region Server configuration

        private string serverConfigurationId;

        private TimeSpan defaultTraceInterval = TimeSpan.FromSeconds(2.5);

        private void SetServerConfigurationId(string id) => serverConfigurationId = id;

        private void SetTraceInterval(TimeSpan interval)
        {
            if (interval > TimeSpan.Zero)
                defaultTraceInterval = interval;
        }

        private Task SaveConfigurationAsync() => ApplySettingsAsync();

        #endregion

        #region Errors

        private void HandleError(Exception exception) => errorCallback?.Invoke(exception);

        private void LogException(Exception exception) => Trace.WriteLine(exception);

        private void ReportException(Exception exception) => exceptionCallback?.Invoke(exception);

        private void ReportError(Exception exception) => errorCallback?.Invoke(exception);

        #endregion

        #region Collector lookup

        private CollectorService FindCollector(string collectorId)
        {
            if (string.IsNullOrEmpty(collectorId))
                return null;
            activeCollectors.TryGetValue(collectorId, out var collector);
            return collector;
        }

        private CollectorService GetCollector(string collectorId)
        {
            return FindCollector(collectorId) ?? throw new Exception(App.Strings.StringTable.CollectorNotFound());
        }

        private CollectorService FindCollectorBySession(string sessionId)
        {
            return activeCollectors.Values.FirstOrDefault(c => c.HostName() == sessionId);
        }

        /// <summary>
        /// A loaded collector by collector id or session id; with <paramref name="load"/> a stored
        /// session is loaded (under <paramref name="sourceTag"/> as its name, when given).
        /// </summary>
        private async Task<CollectorService> FindCollectorAsync(string id, bool load, string sourceTag)
        {
            var collector = FindCollector(id) ?? FindCollectorBySession(id);
            if (collector == null && load && IsPersistenceInitialized())
                collector = await GetOrLoadCollectorAsync(id, sourceTag);
            return collector;
        }

        private Task<CollectorService> GetCollectorAsync(string id, bool load, string sourceTag) => FindCollectorAsync(id, load, sourceTag);

        private Task<CollectorService> OpenCollectorAsync(string id, bool load, string sourceTag) => FindCollectorAsync(id, load, sourceTag);

        /// <summary>A collector for a summary entry, loaded from the store when it isn't running.</summary>
        private Task<CollectorService> GetCollectorUnpooledAsync(string sessionId) => FindCollectorAsync(sessionId, true, App.Strings.StringTable.GetString10());

        #endregion

        #region Collector creation

        private Task<CollectorService> CreateCollectorAsync(CollectorMode mode, string sessionId, long sentinelId, string sessionKey,
            string sentinelUniqueId, long dbId, Func<CollectorService, Task> initialize)
            => CreateCollectorCoreAsync(mode, sessionId, sentinelId, sessionKey, sentinelUniqueId, dbId, initialize);

        /// <summary>
        /// Creates a collector on the shared scheduler and subscribes the ping server to its events.
        /// A null session id gets a new one. The collector is registered by <see cref="RegisterCollectorAsync"/>.
        /// </summary>
        private async Task<CollectorService> CreateCollectorCoreAsync(CollectorMode mode, string sessionId, long sentinelId, string sessionKey,
            string sentinelUniqueId, long dbId, Func<CollectorService, Task> initialize)
        {
            if (string.IsNullOrEmpty(sessionId))
                sessionId = Seldevel.Utils.GuidExtensions.NewBase32Guid();

            var collector = new CollectorService(Transport, mode, sessionId, sentinelId, sessionKey, sentinelUniqueId, dbId, transferQueue,
                GetConfiguration(GetDefaultConfigID()) as ServerConfiguration);

            var owner = new CollectorSubscription { Owner = this, Collector = collector };
            collector.StatusChangedAsync += owner.OnStatusChangedAsync;
            collector.TraceIntervalChangedAsync += OnTraceIntervalChangedAsync;
            collector.FinalHopOnlyChangedAsync += OnFinalHopOnlyChangedAsync;
            collector.ConfigurationChangedAsync += owner.OnConfigurationChangedAsync;

            if (initialize != null)
                await initialize(collector);
            return collector;
        }

        /// <summary>Makes a created collector known to the server (and to the squad).</summary>
        private async Task RegisterCollectorAsync(CollectorService collector)
        {
            activeCollectors[collector.CollectorID] = collector;
            if (collector.Mode == CollectorMode.Sentinel)
                legacySessions[collector.CollectorID] = collector;
            else
                collectorSessions[collector.CollectorID] = collector;

            await UpdateCollectorStateAsync(collector);
        }

        /// <summary>Keeps the squad's row of the collector (config, interval, running state) current.</summary>
        private async Task UpdateCollectorStateAsync(CollectorService collector)
        {
            try
            {
                if (collector.Status() == CollectorStatus.Closed)
                    return;
                await UpdateSquadSessionAsync(collector);
            }
            catch (Exception ex)
            {
                errorCallback?.Invoke(ex);
            }
        }

        private async Task CloseCollectorAsync(CollectorService collector, bool throwIfMissing)
        {
            if (collector == null)
            {
                if (throwIfMissing)
                    throw new Exception(App.Strings.StringTable.CollectorNotFound());
                return;
            }
            await collector.CloseAsync(false);
            activeCollectors.TryRemove(collector.CollectorID, out _);
            collectorSessions.TryRemove(collector.CollectorID, out _);
            legacySessions.TryRemove(collector.CollectorID, out _);
        }

        private sealed class CollectorSubscription
        {
            public PingServerService Owner;
            public CollectorService Collector;

            internal Task OnStatusChangedAsync(ICollectorStatusEventArgs args) => Owner.OnCollectorStatusChangedAsync(args, Collector);

            internal Task OnConfigurationChangedAsync(IConfigurationChangedArgs args) => Owner.UpdateCollectorStateAsync(Collector);
        }

        #endregion

        #region Closures of the other parts

        private sealed class SessionMatchFilter
        {
            public ISessionSnapshot Snapshot;

            internal bool Matches(CollectorService collector) => collector.HostName() == Snapshot.SessionID;
        }

        private sealed class CollectorIdFilter
        {
            public long Id;

            internal bool Matches(KeyValuePair<string, CollectorService> entry) => entry.Value.HubSentinelID == Id;
        }

        private sealed class AckMatchContext
        {
            public global::MagHubShared.Messaging.Messages.HubMessages.SentinelSessionDataAck ack;

            internal bool IsAckSession(CollectorService collector) => collector.HubSentinelID == ack.SessionID;

            internal bool IsAckSessionAlt(CollectorService collector) => collector.HostName() == ack.SessionUniqueID;
        }

        #endregion

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            shutdown.Cancel();
            foreach (var collector in activeCollectors.Values.ToList())
            {
                try { collector.CloseAsync(false).GetAwaiter().GetResult(); }
                catch (Exception ex) { errorCallback?.Invoke(ex); }
            }
            foreach (var summary in summarySessions.Values)
                summary.Dispose();
            summarySessions.Clear();
            allTargetsSession?.Dispose();
            allTargetsSession = null;
            squadLock?.Dispose();
            squadLock = null;
            transferQueue.Dispose();
            hubService?.Dispose();
            base.Dispose();
        }
    }
}
