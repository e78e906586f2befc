using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using CacheEntries;
using Events;
using Events2;
using MetaUI;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace Collector
{
    /// <summary>The IPingServer members: events, traces, sessions, squads, summaries, files and settings.</summary>
    public partial class PingServerService
    {
        #region Events

        private StatusChangedHandler collectorStatusChanged;
        private SettingsChangedEventHandler SettingsChanged;
        private SquadListUpdatedHandler squadListUpdated;
        private SquadStartedRunningHandler SquadChanged;
        private SummaryListUpdatedHandler AllSessionsLoaded;
        private AggregationCallback aggregationCallback;
        private ConnectionChangedCallback connectionChangedCallback;
        private SentinelConnectionChangedHandler sentinelConnectionChanged;
        private MagnetoClientConnectionChangedHandler clientConnectionCallback;
        private CloudConnectConfigChangedEventHandler akP;
        private ClientDeactivationHandler cloudConfigHandler;
        private SendSupportTicketEventHandler supportTicketCallback;
        private AlertActionFiredHandler akq;
        private AlertActionTestedHandler akR;

        private SquadListUpdatedHandler squadCreated => squadListUpdated;
        private SquadListUpdatedHandler SquadDeleted => squadListUpdated;

        public event StatusChangedHandler CollectionStatusEventAsync { add => collectorStatusChanged += value; remove => collectorStatusChanged -= value; }
        public event SettingsChangedEventHandler SettingsChangedEventAsync { add => SettingsChanged += value; remove => SettingsChanged -= value; }
        public event SessionPersistenceUpdatedHandler SessionPersistenceUpdated;
        public event SquadListUpdatedHandler SquadListUpdated { add => squadListUpdated += value; remove => squadListUpdated -= value; }
        public event SquadStartedRunningHandler SquadStartedRunning { add => SquadChanged += value; remove => SquadChanged -= value; }
        public event SummaryListUpdatedHandler SummaryListUpdated { add => AllSessionsLoaded += value; remove => AllSessionsLoaded -= value; }
        public event QualityChangedHandler QualityChangedBatchEventAsync;
        public event BatchTraceHandler BatchTraceCompleteAsync;
        public event AggregationCallback AggregationProcessStateChanged { add => aggregationCallback += value; remove => aggregationCallback -= value; }
        public event MagnetoClientChangedHandler MagnetoClientChanged;
        public event ConnectionChangedCallback MagnetoConnectionChanged { add => connectionChangedCallback += value; remove => connectionChangedCallback -= value; }
        public event SentinelConnectionChangedHandler SentinelConnectionChanged { add => sentinelConnectionChanged += value; remove => sentinelConnectionChanged -= value; }
        public event MagnetoSentinelOnlineStatusChangedHandler MagnetoSentinelOnlineStatusChanged;
        public event SentinelOfflineNotificationHandler SentinelOfflineNotification;
        public event MagnetoClientConnectionChangedHandler MagnetoClientConnectionChanged { add => clientConnectionCallback += value; remove => clientConnectionCallback -= value; }
        public event SentinelClientConnectionChangedHandler SentinelClientConnectionChanged;
        public event SentinelLndDeviceDataReceivedHandler SentinelLndDeviceDataReceived;
        public event MagHubMessageNeedsDisplayedHandler MagHubMessageNeedsDisplayed;
        public event CloudConnectEnabledHandler CloudConnectEnabled;
        public event AgentEnablementChangedHandler AgentEnablementChanged;
        public event SessionRefusedEventHandler SessionRefusedEvent;
        public event VersionUpdateEventHandler VersionUpdateEvent;
        public event CloudConnectConfigChangedEventHandler CloudConnectConfigChangedEvent { add => akP += value; remove => akP -= value; }
        public event ClientDeactivationHandler CloudConnectDeactivatedAsync { add => cloudConfigHandler += value; remove => cloudConfigHandler -= value; }
        public event SendSupportTicketEventHandler SendSupportTicketEvent { add => supportTicketCallback += value; remove => supportTicketCallback -= value; }
        public event SidekickCommandCompletedEventHandler SidekickCommandCompletedEvent;
        public event CloudConnectAccountUpdatedHandler CloudConnectAccountUpdated;
        public event AlertActionFiredHandler ClientAlertActionFiredAsync { add => akq += value; remove => akq -= value; }
        public event AlertActionTestedHandler ClientAlertActionTestedAsync { add => akR += value; remove => akR -= value; }

        #endregion

        #region Server general

        public IProgressInfo GetAggregationProcessInfo()
        {
            lock (progressTracker)
                return progressTracker.Total;
        }

        /// <summary>Throws, so a client can check how server exceptions reach it.</summary>
        public void ThrowTextException()
        {
            throw new InvalidOperationException(StringTable.GetString10());
        }

        public bool IsPersistenceInitialized() => sessionStore != null;

        public string GetCustomDataFolder() => settingStorage.Folder;

        #endregion

        #region Collector CRUD

        /// <summary>Loads a stored session (if not loaded) and returns its collector id.</summary>
        public async Task<string> LoadSessionAsync(string sessionID)
        {
            var collector = await FindCollectorAsync(sessionID, true, StringTable.GetString10());
            return collector?.CollectorID;
        }

        public async Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname, string configID,
            TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            var collector = await StartCollectorAsync(CollectorMode.Local, targetHostname ?? string.Empty, targetIP,
                string.IsNullOrWhiteSpace(targetDescription) ? targetIP?.ToString() ?? targetHostname : targetDescription,
                newSessionID, 0L, null, null, 0L, string.IsNullOrEmpty(configID) ? null : configID, traceInterval, 0L, autoStart);
            return collector.CollectorID;
        }

        public async Task<string> CreateNewTraceOnSentinel(string uniqueId, string targetDescription, string configID, TimeSpan traceInterval,
            long sentinelID, string sentinelUniqueId, bool waitForFirstTrace, string targetCloudConnectAccountId = "", long DbID = 0)
        {
            IPAddress.TryParse(targetDescription, out var address);
            var collector = await StartCollectorAsync(CollectorMode.Magneto, address == null ? targetDescription : string.Empty,
                address ?? IPAddress.None, targetDescription, uniqueId, sentinelID, targetCloudConnectAccountId, sentinelUniqueId, DbID,
                string.IsNullOrEmpty(configID) ? null : configID, traceInterval, 0L, true);
            if (waitForFirstTrace)
            {
                var first = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                TraceCompleteHandler handler = args => { first.TrySetResult(true); return Task.CompletedTask; };
                collector.TraceCompleteEventAsync += handler;
                try
                {
                    await Task.WhenAny(first.Task, Task.Delay(traceInterval + TimeSpan.FromSeconds(30)));
                }
                finally
                {
                    collector.TraceCompleteEventAsync -= handler;
                }
            }
            return collector.CollectorID;
        }

        public async Task<ICollector> GetCollectorBySessionIDAsync(string sessionId)
        {
            return await FindCollectorAsync(sessionId, true, StringTable.GetString10());
        }

        public bool ContainsCollectorKey(string collectorID) => !string.IsNullOrEmpty(collectorID) && activeCollectors.ContainsKey(collectorID);

        public bool HasAnyCollectors() => !collectorSessions.IsEmpty;

        public int CollectorCount() => collectorSessions.Count;

        public int RunningCollectorCount() => collectorSessions.Values.Count(c => c.Status() == CollectorStatus.Running);

        public string[] GetRunningCollectorsIDs()
        {
            return collectorSessions.Values.Where(c => c.Status() == CollectorStatus.Running).Select(c => c.CollectorID).ToArray();
        }

        public Task CloseCollectorAsync(string collectorID)
        {
            if (string.IsNullOrEmpty(collectorID))
                return Task.CompletedTask;
            return CloseCollectorAsync(collectorID, false);
        }

        public async Task CloseCollectorsAsync()
        {
            foreach (var collector in collectorSessions.Values.ToList())
                await CloseCollectorAsync(collector, false);
        }

        /// <summary>Closes every collector whose session is not kept (ad hoc sessions and loaded files).</summary>
        public async Task CloseAdHocsSessionsAsync()
        {
            foreach (var collector in collectorSessions.Values.ToList())
            {
                if (collector.GetPersistenceMode() != SessionPersistenceMode.PersistLocally)
                    await CloseCollectorAsync(collector, false);
            }
        }

        public async Task<string[]> GetDatabaseIntegrityAsync()
        {
            if (!IsPersistenceInitialized())
                throw new Exception(StringTable.PersistenceNotReady());
            return await sessionStore.CheckIntegrityAsync();
        }

        public async Task<byte[]> GetMasterDataFileCopyAsync()
        {
            if (!IsPersistenceInitialized())
                return null;
            return await sessionStore.GetMasterFileCopyAsync();
        }

        public async Task LoadSessionsForAdoption(IEnumerable<string> sessionIDs)
        {
            foreach (var sessionId in sessionIDs ?? Enumerable.Empty<string>())
            {
                try
                {
                    await FindCollectorAsync(sessionId, true, StringTable.GetString10());
                }
                catch (Exception ex)
                {
                    errorCallback?.Invoke(ex);
                }
            }
        }

        /// <summary>Stops the traces of every collector (the generators stop sending).</summary>
        public void StopRemoteGenerators()
        {
            foreach (var collector in activeCollectors.Values)
                transferQueue.Unsubscribe(collector.CollectorID);
        }

        public Task InitSentinelCollectorsAsync() => InitSentinelCollectorsCoreAsync();

        private async Task InitSentinelCollectorsCoreAsync()
        {
            if (!await IsSentinelEnabledAsync() || !IsPersistenceInitialized())
                return;
            foreach (var snapshot in await GetAllStoredSessionsAsync())
            {
                if (!string.IsNullOrEmpty(snapshot.HubSentinelID) && FindCollectorBySession(snapshot.SessionID) == null)
                    await FindCollectorAsync(snapshot.SessionID, true, StringTable.GetString10());
            }
        }

        #endregion

        #region Files

        private readonly ConcurrentDictionary<string, ProgressInfo> progressInfos = new ConcurrentDictionary<string, ProgressInfo>();

        public IProgressInfo CreateProgressInfo()
        {
            var progress = new ProgressInfo();
            progressInfos[progress.LoaderID] = progress;
            progress.CurrentOperationsCompleted += () => progressInfos.TryRemove(progress.LoaderID, out _);
            return progress;
        }

        private ProgressInfo GetProgressInfo(string loaderID)
        {
            if (loaderID != null && progressInfos.TryGetValue(loaderID, out var progress))
                return progress;
            return new ProgressInfo();
        }

        /// <summary>
        /// Loads a trace file into a new collector (not started) and returns its collector id; with
        /// <paramref name="importToDB"/> its session is kept in the store.
        /// </summary>
        public async Task<string> LoadPP2Async(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newCollectorID,
            string targetDescription, bool bWorkspace = false, long SessionDBID = 0, CancellationToken cancelToken = default)
        {
            var progress = GetProgressInfo(loaderID);
            var collector = await CreateCollectorCoreAsync(CollectorMode.Local, newCollectorID, 0L, null, null, SessionDBID, null);
            try
            {
                if (importToDB && IsPersistenceInitialized())
                {
                    var session = await sessionStore.CreateSessionAsync(collector.HostName(), targetDescription ?? string.Empty, null, null, 0L, 0L,
                        CollectorMode.Local, false, false, 0L);
                    await session.ApplyPersistence(SessionPersistenceMode.PersistLocally);
                    collector.ReplaceStatusSource(session.GetController());
                    await collector.AttachSessionAsync(session);
                }
                using (var stream = new MemoryStream(fileBytes, false))
                using (cancelToken.Register(progress.Cancel))
                {
                    await Caching.TraceFileReader.ImportAsync(collector, stream, progress, targetDescription, numOfSamples > 0 ? numOfSamples : -1);
                }
                cancelToken.ThrowIfCancellationRequested();
                await RegisterCollectorAsync(collector);
                if (!bWorkspace && hostMonitor != null)
                    await hostMonitor.AddCollectorAsync(collector, collector.PrimaryHost(), 0);
                return collector.CollectorID;
            }
            catch
            {
                await collector.CloseAsync(false);
                throw;
            }
            finally
            {
                progress.SetCurrentOperationCompleted();
            }
        }

        /// <summary>Loads a sample trace file (shown, not kept).</summary>
        public Task<string> LoadPPSampleAsync(byte[] fileBytes, string loaderID, CancellationToken cancelToken = default)
        {
            return LoadPP2Async(fileBytes, loaderID, -1, false, null, null, false, 0L, cancelToken);
        }

        public Task<byte[]> SavePP2Async(string collectorID, DateTime startTime, DateTime endTime, int maxSampleCount,
            LicenseStatusMode licenseMode, CancellationToken cancellationToken = default)
        {
            return FetchCedarPacketFromDatabaseAsync(collectorID, licenseMode, startTime, endTime, maxSampleCount <= 0 ? -1 : maxSampleCount);
        }

        #endregion

        #region Sessions

        private Task<ISessionSnapshot[]> LoadSnapshotsAsync() => GetAllStoredSessionsAsync();

        #endregion

        #region Squads

        public Task<ISquad[]> GetAllStoredSquadsAsync() => squadService.GetSquadsAsync();

        public ISquad GetRunningSquad() => activeSquad;

        public Task<ISquad> GetRunningSquadAsync() => Task.FromResult(activeSquad);

        /// <summary>True when a collector of the open squad uses custom host values (custom columns).</summary>
        public bool IsRunningSquadUsingCustomHostValues()
        {
            return activeSquad != null && collectorSessions.Values.Any(c => c.IsUsingCustomColumnValues());
        }

        public async Task RenameSquadAsync(string description)
        {
            if (activeSquad == null)
                return;
            activeSquad.Description = description;
            if (activeSquad is Squad squad)
                squad.HasDefaultDescription = false;
            await squadService.SaveSquadAsync(activeSquad);
            squadListUpdated?.Invoke();
        }

        public async Task RenameOtherSquadAsync(string squadGuid, string description)
        {
            var squad = await squadService.GetSquadAsync(squadGuid);
            if (squad == null)
                return;
            squad.Description = description;
            if (squad is Squad row)
                row.HasDefaultDescription = false;
            await squadService.SaveSquadAsync(squad);
            squadListUpdated?.Invoke();
        }

        /// <summary>Closes the open squad: its summaries and collectors, and lets go of its lock.</summary>
        public async Task CloseDownSquadAsync()
        {
            foreach (var summary in summarySessions.Values.ToList())
                summary.Dispose();
            summarySessions.Clear();
            allTargetsSession?.Dispose();
            allTargetsSession = null;

            await CloseCollectorsAsync();

            if (activeSquad != null)
                activeSquad.IsCurrentlyRunning = false;
            activeSquad = null;
            squadLock?.Dispose();
            squadLock = null;
        }

        #endregion

        #region Configuration

        public IBaseConfiguration GetConfiguration(string configID)
        {
            return settingStorage.GetServerConfiguration(string.IsNullOrEmpty(configID) ? null : configID);
        }

        public string GetDefaultConfigID() => serverConfigurationId ?? settingStorage.GetServerConfiguration(null)?.ID;

        public TimeSpan GetDefaultTraceInterval() => defaultTraceInterval;

        public IBaseConfiguration[] GetConfigurations() => settingStorage.GetServerConfigurations();

        public IMetaStuff GetSettingMetaUI(string metaUIType) => settingStorage.GetServerMetaStuff(metaUIType);

        public MetaSettings GetNewServerConfig() => new MetaSettings(settingStorage.CreateServerConfiguration());

        public IMetaStuff GetPacketTypeMeta(string genName)
        {
            var info = App.Networking.MessageTypes.Generators.FirstOrDefault(g => string.Equals(g.ID, genName, StringComparison.OrdinalIgnoreCase));
            if (info == null)
                return null;
            return info.SettingMetaFactory?.Invoke(info, info.CreateSettings?.Invoke(info));
        }

        private readonly List<IHostStatDef> hostStatDefs = new List<IHostStatDef>();

        /// <summary>Adds stat definitions (statistics columns) the collectors can compute.</summary>
        public void RegisterHostStatDefs(IEnumerable<IHostStatDef> statDefs)
        {
            lock (hostStatDefs)
                hostStatDefs.AddRange(statDefs.Where(d => d != null && !hostStatDefs.Contains(d)));
        }

        public IHostStatDef[] GetAllHostStatDefs()
        {
            lock (hostStatDefs)
                return hostStatDefs.ToArray();
        }

        public void StartFlexMigration(bool bEnabled)
        {
            if (bEnabled && IsPersistenceInitialized())
                _ = sessionStore.StartFlexMigrationAsync().ContinueWith(t => errorCallback?.Invoke(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion

        #region Summaries

        public async Task<ISummary> GetAllTargetsSummaryAsync()
        {
            if (allTargetsSession == null)
            {
                if (activeSquad == null)
                    await OpenLastSquadAsync();
                if (allTargetsSession == null)
                {
                    allTargetsSession = await SummarySession.CreateAsync(this, true, Transport, StringTable.GetAllTargetsDescription(), Guid.NewGuid().ToString());
                    allTargetsSession.AddConfigIdChangedHandler(OnSummaryConfigIdChanged);
                }
            }
            return allTargetsSession;
        }

        public async Task<ISummary> CreateNewSummaryAsync(string description)
        {
            var guid = Guid.NewGuid();
            var summary = await SummarySession.CreateAsync(this, false, Transport, description, guid.ToString());
            if (activeSquad != null)
            {
                var row = new SquadSummary { Description = description, Guid = guid, SquadDbID = activeSquad.DbID, IsAllTargets = false };
                await squadService.SaveSummaryAsync(row);
                summary.PollInterval = row.DbID;
            }
            summarySessions[summary.SessionId] = summary;
            summary.AddSummaryChangedHandler(OnSummaryChanged);
            summary.AddConfigIdChangedHandler(OnSummaryConfigIdChanged);
            AllSessionsLoaded?.Invoke();
            return summary;
        }

        /// <summary>A new summary named with the next free number.</summary>
        public Task<ISummary> CreateNewSummaryAutoNamedAsync()
        {
            var names = new HashSet<string>(summarySessions.Values.Select(s => s.Name));
            var number = summarySessions.Count + 1;
            while (names.Contains(number.ToString()))
                number++;
            return CreateNewSummaryAsync(number.ToString());
        }

        public List<ISummaryDetails> GetAllSummaryDetails()
        {
            var summaries = new List<SummarySession>();
            if (allTargetsSession != null)
                summaries.Add(allTargetsSession);
            summaries.AddRange(summarySessions.Values.OrderBy(s => s.PollInterval));
            return summaries.Select(s => (ISummaryDetails)new SummaryDetails
            {
                IsAllTargets = s.IsActive,
                UniqueID = s.SessionId,
                Name = s.Name,
                DbID = s.PollInterval,
                ConfigurationID = s.ConfigurationId,
                Hosts = s.Items
            }).ToList();
        }

        public ISummary FindSummaryByUniqueID(string summaryUniqueID)
        {
            if (string.IsNullOrEmpty(summaryUniqueID))
                return null;
            if (allTargetsSession != null && allTargetsSession.SessionId == summaryUniqueID)
                return allTargetsSession;
            summarySessions.TryGetValue(summaryUniqueID, out var summary);
            return summary;
        }

        public Task<ISummary> FindSummaryByUniqueIDAsync(string summaryUniqueID) => Task.FromResult(FindSummaryByUniqueID(summaryUniqueID));

        public async Task DeleteSummaryAsync(string summaryUniqueID)
        {
            if (!summarySessions.TryRemove(summaryUniqueID ?? string.Empty, out var summary))
                return;
            summary.RemoveSummaryChangedHandler(OnSummaryChanged);
            summary.RemoveConfigIdChangedHandler(OnSummaryConfigIdChanged);
            if (summary.PollInterval != 0)
                await squadService.DeleteSummaryAsync(summary.PollInterval);
            summary.Dispose();
            AllSessionsLoaded?.Invoke();
        }

        public async Task DeleteAllSummariesAsync()
        {
            foreach (var id in summarySessions.Keys.ToList())
                await DeleteSummaryAsync(id);
        }

        public async Task RenameSummaryAsync(string summaryName, string summaryUniqueID)
        {
            if (FindSummaryByUniqueID(summaryUniqueID) is SummarySession summary)
            {
                await summary.SetNameAsync(summaryName);
                AllSessionsLoaded?.Invoke();
            }
        }

        public Task<string[]> GetSummaryIdsForCollector(string collectorId, int hostId)
        {
            var ids = summarySessions.Values.Where(s => s.FindHost(collectorId, hostId) != null).Select(s => s.SessionId).ToArray();
            return Task.FromResult(ids);
        }

        /// <summary>Keeps a summary's hosts in the squad store as they are added and removed.</summary>
        private async Task OnSummaryChanged(ISummaryChangedEventArgs e)
        {
            try
            {
                if (activeSquad == null || !(FindSummaryByUniqueID(e.SummaryID) is SummarySession summary) || summary.PollInterval == 0)
                    return;
                var collector = FindCollector(e.CollectorID);
                var sessionId = collector?.HostName() ?? e.CollectorID;
                if (e.ChangeType == SummaryChangeType.HostAdded)
                {
                    await squadService.SaveSummaryEntryAsync(new SquadSummaryEntry
                    {
                        SummaryDbID = summary.PollInterval,
                        SquadDbID = activeSquad.DbID,
                        SessionID = sessionId,
                        HostID = e.HostID
                    });
                }
                else if (e.ChangeType == SummaryChangeType.HostRemoved)
                {
                    await squadService.RemoveSummaryEntryAsync(summary.PollInterval, sessionId, e.HostID);
                }
            }
            catch (Exception ex)
            {
                errorCallback?.Invoke(ex);
            }
        }

        /// <summary>A summary was renamed: keep its new name in the squad store.</summary>
        private async Task OnSummaryConfigIdChanged(string summaryId, string name)
        {
            try
            {
                if (activeSquad == null || !(FindSummaryByUniqueID(summaryId) is SummarySession summary) || summary.PollInterval == 0)
                    return;
                await squadService.SaveSummaryAsync(new SquadSummary
                {
                    DbID = summary.PollInterval,
                    Guid = Guid.TryParse(summary.SessionId, out var guid) ? guid : Guid.Empty,
                    SquadDbID = activeSquad.DbID,
                    Description = name,
                    IsAllTargets = summary.IsActive
                });
            }
            catch (Exception ex)
            {
                errorCallback?.Invoke(ex);
            }
        }

        #endregion

        #region Support

        public ExceptionBundle CreateSupportTicketExceptionBundle(Exception ex = null)
        {
            return new ExceptionBundle(ex ?? new Exception(StringTable.GetString10()));
        }

        #endregion
    }
}
