using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Collector;
using Events2;
using Events;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Persistence;
using Remoting;
using App.Strings;
using Caching;

namespace Seldevel.Controller {
    [ConstructClass(ConstructType.Local)][Obfuscation(ApplyToMembers = false)]
    public partial class CollectorProxy : Remotable, ICollector
    {
        private Dictionary<int, Seldevel.Model.IHost> m_hosts = new Dictionary<int, Seldevel.Model.IHost>();

        [Obfuscation(ApplyToMembers = false)]
        public static implicit operator CollectorProxy(CollectorService collector) {
            CollectorProxy license = new CollectorProxy();
            license.SetCollectorID(collector.UserName());
            license.SetSessionId(collector.PrimaryHost()?.HostID ?? 0);
            license.SetTargetAddress(collector.HostName());
            license.SetTargetName(collector.GetSessionKey());
            license.SetStartTime(collector.StartedAt());
            license.SetOwnerName(collector.Label());
            license.SetSampleCount(collector.Sequence());
            license.SetIsTracing(collector.IsPaused());
            license.SetIsEnabled(collector.CanStart());
            return license;
        }

        [Obfuscation(ApplyToMembers = false)]
        public static implicit operator CollectorService(CollectorProxy license) { return null; }

        public string GetCollectorID() { return base.ContractID; }
        public void SetCollectorID(string id) { base.ContractID = id; }

        private string m_notes;
        public string GetOwnerName() { return m_notes; }
        public void SetOwnerName(string value) { m_notes = value; }

        private long m_currentRouteID;
        public long GetSampleCount() { return m_currentRouteID; }
        public void SetSampleCount(long value) { m_currentRouteID = value; }

        private CollectorStatus? m_status;
        public void SetStatus(CollectorStatus status) {
            m_status = status;
            if (status == CollectorStatus.Running) {
                if (this.GetStartTime() == default(DateTime)) {
                    this.SetStartTime(this.GetDataTemporals().Start);
                }
            }
        }

        public CollectorStatus GetStatus() {
            try {
                if (!m_status.HasValue) {
                    this.RemoveStatusChangedHandler(new StatusChangedHandler(OnStatusChanged));
                    this.AddStatusChangedHandler(new StatusChangedHandler(OnStatusChanged));
                    m_status = DoRemoteFunction<CollectorStatus>(GetMemberName(StringTable.GetString1074()));
                }
                return m_status.Value;
            } catch (Exception e) when (HandleException(e)) {
                CloseCollector(false);
                return CollectorStatus.Closed;
            }
        }

        public async Task<CollectorStatus> GetStatusAsync() {
            try {
                if (!m_status.HasValue) {
                    this.RemoveStatusChangedHandler(new StatusChangedHandler(OnStatusChanged));
                    this.AddStatusChangedHandler(new StatusChangedHandler(OnStatusChanged));
                    m_status = await DoRemoteFunctionAsync<CollectorStatus>(GetMemberName(StringTable.GetString1128()));
                }
                return m_status.Value;
            } catch (Exception e) when (HandleException(e)) {
                CloseCollector(false);
                return CollectorStatus.Closed;
            }
        }

        private Task OnStatusChanged(ICollectorStatusEventArgs args) {
            m_status = args.NewStatus;
            return Task.CompletedTask;
        }

        private DateTime m_firstAttemptDate;
        public DateTime GetStartTime() { return m_firstAttemptDate; }
        public void SetStartTime(DateTime value) { m_firstAttemptDate = value; }

        private int m_defaultTraceIntervalSec;
        public int GetSessionId() { return m_defaultTraceIntervalSec; }
        public void SetSessionId(int value) { m_defaultTraceIntervalSec = value; }

        private string m_originalTarget;
        public string GetTargetAddress() { return m_originalTarget; }
        public void SetTargetAddress(string target) { m_originalTarget = target; }

        private string m_targetHost;
        public string GetTargetName() { return m_targetHost; }
        public void SetTargetName(string targetHost) { m_targetHost = targetHost; }

        private bool m_autoStart;
        public bool GetIsTracing() { return m_autoStart; }
        public void SetIsTracing(bool value) { m_autoStart = value; }

        private bool m_useDnsNames;
        public bool GetIsEnabled() { return m_useDnsNames; }
        public void SetIsEnabled(bool value) { m_useDnsNames = value; }

        private Seldevel.Model.IHost m_targetHostEntity;
        public Seldevel.Model.IHost GetTargetHostValue() {
            if (m_targetHostEntity is null) {
                m_targetHostEntity = this.GetTargetHost();
                if (m_targetHostEntity is null) {
                    throw new Exception(StringTable.GetString1075() + this.GetTargetAddress() + StringTable.GetString23() + this.GetTargetName());
                }
            }
            return m_targetHostEntity;
        }

        public void OnTargetHostChanged(ITargetHostChangedArgs args) {
            if (base.IsDisposed) { return; }
            try {
                Seldevel.Model.IHost host = this.GetTargetHost();
                host.IPAddress = args.IPAddress;
                this.GetHost(host.HostID).IPAddress = args.IPAddress;
            } catch (Exception e) when (ExceptionFilter.A(e)) {
            }
        }

        public void AddHostNameResolvedHandler(TargetHostChangedHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1022()); }
        public void RemoveHostNameResolvedHandler(TargetHostChangedHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1022()); }
        public void AddHostAlertHandler(HostAlertChangedHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1076()); }
        public void RemoveHostAlertHandler(HostAlertChangedHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1076()); }
        public void AddRouteChangedHandler(HostChangedHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1077()); }
        public void RemoveRouteChangedHandler(HostChangedHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1077()); }
        public void AddSampleRangeHandler(DynamicDnsModeHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1078()); }
        public void RemoveSampleRangeHandler(DynamicDnsModeHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1078()); }
        public void AddHostListChangedHandler(HostNameChangedHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1079()); }
        public void RemoveHostListChangedHandler(HostNameChangedHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1079()); }
        public void AddQualityChangedHandler(TraceHopHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1027()); }
        public void RemoveQualityChangedHandler(TraceHopHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1027()); }
        public void AddTemporalsChangedHandler(TraceCompleteHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1080()); }
        public void RemoveTemporalsChangedHandler(TraceCompleteHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1080()); }

        private ConcurrentDictionary<StatusChangedHandler, object> m_collectorStatusChangedHandlers = new ConcurrentDictionary<StatusChangedHandler, object>();
        public void AddStatusChangedHandler(StatusChangedHandler value) {
            m_collectorStatusChangedHandlers.TryAdd(value, this);
            this.SubscribeEvent((Delegate)value, StringTable.GetString1081());
        }
        public void RemoveStatusChangedHandler(StatusChangedHandler value) {
            object removed;
            m_collectorStatusChangedHandlers.TryRemove(value, out removed);
            this.UnsubscribeEvent((Delegate)value, StringTable.GetString1081());
        }

        public void AddCustomValueChangedHandler(CommentsChangedHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1082()); }
        public void RemoveCustomValueChangedHandler(CommentsChangedHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1082()); }
        public void AddConfigurationChangedHandler(ConfigurationChangedHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1083()); }
        public void RemoveConfigurationChangedHandler(ConfigurationChangedHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1083()); }
        public void AddTraceIntervalChangedHandler(TraceIntervalChangedHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1084()); }
        public void RemoveTraceIntervalChangedHandler(TraceIntervalChangedHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1084()); }
        public void AddStatusTransitionHandler(AlertHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1085()); }
        public void RemoveStatusTransitionHandler(AlertHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1085()); }
        public void AddNameChangedHandler(Action<string> value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1086()); }
        public void RemoveNameChangedHandler(Action<string> value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1086()); }
        public void AddSentinelChangedHandler(CustomColumnChangedHandler value) { this.SubscribeEvent((Delegate)value, StringTable.GetString1087()); }
        public void RemoveSentinelChangedHandler(CustomColumnChangedHandler value) { this.UnsubscribeEvent((Delegate)value, StringTable.GetString1087()); }

        private Task OnHostNameResolved(Seldevel.Model.IHostNameResolutionArgs args) {
            m_hostNameSem.Wait();
            try {
                if (m_hosts.TryGetValue(args.HostID, out var host)) {
                    host.AliasName = args.AliasName;
                    host.HostName = args.HostName;
                }
                if (args.HostID == m_targetHostEntity?.HostID) {
                    m_targetHostEntity.AliasName = args.AliasName;
                    m_targetHostEntity.HostName = args.HostName;
                }
            } finally {
                m_hostNameSem.Release();
            }
            return Task.CompletedTask;
        }

        private bool m_subscribedForNameResolutions;
        private readonly SemaphoreSlim m_hostNameSem = new SemaphoreSlim(1, 1);

        public async Task<SessionPersistenceMode> GetPersistenceModeAsync() {
            try {
                return await DoRemoteFunctionAsync<SessionPersistenceMode>(GetMemberName(StringTable.GetString1396()));
            } catch (Exception e) when (HandleException(e)) {
                return SessionPersistenceMode.AdHoc;
            }
        }

        public SessionPersistenceMode GetPersistenceMode() {
            try {
                return DoRemoteFunction<SessionPersistenceMode>(GetMemberName(StringTable.GetString1088()));
            } catch (Exception e) when (HandleException(e)) {
                return SessionPersistenceMode.AdHoc;
            }
        }

        public Task SetPersistenceModeAsync(SessionPersistenceMode mode) {
            return DoRemoteFunctionAsync(GetMemberName(StringTable.GetString1089()), mode);
        }

        public async Task SetDynamicDnsModeAsync(DynamicDnsMode value) {
            await DoRemoteFunctionAsync(GetMemberName(StringTable.GetString1397()), value);
        }

        public CollectorStatus Start() {
            m_status = CollectorStatus.Running;
            return DoRemoteFunction<CollectorStatus>(GetMemberName(StringTable.GetString1090()));
        }

        public Task<CollectorStatus> StartAsync() {
            m_status = CollectorStatus.Running;
            return DoRemoteFunctionAsync<CollectorStatus>(GetMemberName(StringTable.GetString1091()));
        }

        public CollectorStatus CloseCollector(bool cleanup) {
            try {
                m_status = CollectorStatus.Closed;
                foreach (var handler in m_collectorStatusChangedHandlers.Keys) {
                    handler(new CollectorStatusEventArgs() { CollectorID = this.GetCollectorID(), NewStatus = CollectorStatus.Closed, Action = CollectorAction.Closed, FirstTimeStarted = false });
                }
                DoRemoteFunction<CollectorStatus>(GetMemberName(StringTable.GetString1092()), cleanup);
                return CollectorStatus.Closed;
            } catch (Exception e) when (HandleException(e)) {
                return CollectorStatus.Closed;
            } finally {
                this.Dispose();
            }
        }

        public bool IsTracingToFullRoute() {
            return DoRemoteFunction<bool>(GetMemberName(StringTable.GetString1093()));
        }

        public CollectorStatus Pause() {
            m_status = CollectorStatus.Paused;
            return DoRemoteFunction<CollectorStatus>(GetMemberName(StringTable.GetString1094()));
        }

        public Task<CollectorStatus> PauseAsync() {
            m_status = CollectorStatus.Paused;
            return DoRemoteFunctionAsync<CollectorStatus>(GetMemberName(StringTable.GetString1095()));
        }

        public CollectorStatus ResumeCollector(bool cleanup) {
            return DoRemoteFunction<CollectorStatus>(GetMemberName(StringTable.GetString1096()), cleanup);
        }

        public Seldevel.Model.IHost GetTargetHost() {
            if (m_targetHostEntity == null) {
                m_hostNameSem.Wait();
                try {
                    if (m_targetHostEntity == null) {
                        m_targetHostEntity = DoRemoteFunction<Seldevel.Model.IHost>(GetMemberName(StringTable.GetString1097()));
                        SaveHosts(new Seldevel.Model.IHost[] { m_targetHostEntity });
                    }
                } finally {
                    m_hostNameSem.Release();
                }
            }
            return m_targetHostEntity;
        }

        public async Task<Seldevel.Model.IHost> GetTargetHostAsync() {
            if (m_targetHostEntity == null) {
                await m_hostNameSem.WaitAsync();
                try {
                    if (m_targetHostEntity == null) {
                        m_targetHostEntity = await DoRemoteFunctionAsync<Seldevel.Model.IHost>(StringTable.GetString1097());
                        SaveHosts(new Seldevel.Model.IHost[] { m_targetHostEntity });
                    }
                } finally {
                    m_hostNameSem.Release();
                }
            }
            return m_targetHostEntity;
        }

        public async Task<Seldevel.Model.IRouteHostStats> GetTraceStatsByHostIDsAsync(int[] hostIds, DateTime start, DateTime end, int[] avoidHostIDs, CancellationToken ct = default) {
            try {
                return await DoRemoteFunctionAsync<Seldevel.Model.IRouteHostStats>(GetMemberName(StringTable.GetString1398()), hostIds, start, end, avoidHostIDs, ct);
            } catch (Exception e) when (HandleException(e)) {
                return null;
            }
        }

        private bool HandleException(Exception e) {
            bool value = ExceptionFilter.A(e);
            if (value) {
                m_status = CollectorStatus.Closed;
            }
            return value;
        }

        public async Task<Seldevel.Model.IRouteHostStats> GetTraceStatsAsync(DateTime start, DateTime end, int[] avoidHostIDs, CancellationToken ct = default) {
            try {
                return await DoRemoteFunctionAsync<Seldevel.Model.IRouteHostStats>(GetMemberName(StringTable.GetString1399()), start, end, avoidHostIDs, ct);
            } catch (Exception e) when (HandleException(e)) {
                throw;
            }
        }

        public async Task<IDataPointBuckets> GetDataPointBucketsAsync(int hostId, DateTime start, DateTime end, long aggregateMode, bool isLatest, bool onlyInSession = false, CancellationToken ct = default) {
            try {
                return await DoRemoteFunctionAsync<IDataPointBuckets>(GetMemberName(StringTable.GetString954()), hostId, start, end, aggregateMode, isLatest, onlyInSession, ct);
            } catch (Exception e) when (HandleException(e)) {
                return null;
            }
        }

        public async Task<IDataPointBuckets> GetDataPointBucketsAtSizeAsync(int hostId, DateTime start, DateTime end, long width, bool isLatest, CancellationToken ct = default) {
            try {
                return await DoRemoteFunctionAsync<IDataPointBuckets>(GetMemberName(StringTable.GetString1400()), hostId, start, end, width, isLatest, ct);
            } catch (Exception e) when (HandleException(e)) {
                return null;
            }
        }

        private IDateTimeRange m_dataTemporals;
        public IDateTimeRange GetDataTemporals() {
            if (m_dataTemporals == null) {
                m_dataTemporals = DoRemoteFunction<IDateTimeRange>(GetMemberName(StringTable.GetString1098()));
                if (m_subscribedForDataUpdates) {
                    this.RemoveTemporalsChangedHandler(new TraceCompleteHandler(OnTraceEvent));
                    this.AddTemporalsChangedHandler(new TraceCompleteHandler(OnTraceEvent));
                }
            }
            return m_dataTemporals;
        }

        public async Task<IDateTimeRange> GetDataTemporalsAsync() {
            if (m_dataTemporals == null) {
                m_dataTemporals = await DoRemoteFunctionAsync<IDateTimeRange>(GetMemberName(StringTable.GetString1401()));
                if (m_subscribedForDataUpdates) {
                    this.RemoveTemporalsChangedHandler(new TraceCompleteHandler(OnTraceEvent));
                    this.AddTemporalsChangedHandler(new TraceCompleteHandler(OnTraceEvent));
                }
            }
            return m_dataTemporals;
        }

        public void UpdateDataEnd(DateTime date) {
            if (m_dataTemporals != null && date > m_dataTemporals.End) {
                m_dataTemporals.End = date;
            }
        }

        private bool m_subscribedForDataUpdates = true;
        public bool IsTemporalsTracked() { return m_subscribedForDataUpdates; }
        public void SetTemporalsTracked(bool value) {
            if (m_subscribedForDataUpdates != value) {
                this.RemoveTemporalsChangedHandler(new TraceCompleteHandler(OnTraceEvent));
                m_dataTemporals = null;
                m_subscribedForDataUpdates = value;
            }
        }

        private Task OnTraceEvent(ITraceEventArgs e) {
            if (m_dataTemporals != null && e.TraceDate > m_dataTemporals.End) {
                m_dataTemporals.End = e.TraceDate;
            }
            return Task.CompletedTask;
        }

        public async Task EnsureSampleRangeLoadedAsync(DateTime start, DateTime end, int hostIdA, int hostIdB, CancellationToken ct = default) {
            await DoRemoteFunctionAsync(GetMemberName(StringTable.GetString1402()), start, end, hostIdA, hostIdB, ct);
        }

        private string m_configName;
        public string GetConfigurationName() {
            if (m_configName != null) { return m_configName; }
            try {
                SubscribeConfigurationChanges();
                return m_configName = DoRemoteFunction<string>(GetMemberName(StringTable.GetString1099()));
            } catch (Exception e) when (HandleException(e)) {
                return string.Empty;
            }
        }

        public async Task<string> GetConfigurationNameAsync() {
            if (m_configName != null) { return m_configName; }
            try {
                SubscribeConfigurationChanges();
                return m_configName = await DoRemoteFunctionAsync<string>(GetMemberName(StringTable.GetString1403()));
            } catch (Exception e) when (HandleException(e)) {
                return string.Empty;
            }
        }

        private string m_configID;
        public string GetConfigurationID() {
            if (m_configID != null) { return m_configID; }
            try {
                SubscribeConfigurationChanges();
                return m_configID = DoRemoteFunction<string>(GetMemberName(StringTable.GetString1100()));
            } catch (Exception e) when (HandleException(e)) {
                return string.Empty;
            }
        }

        public async Task<string> GetConfigurationIDAsync() {
            if (m_configID != null) { return m_configID; }
            try {
                SubscribeConfigurationChanges();
                return m_configID = await DoRemoteFunctionAsync<string>(GetMemberName(StringTable.GetString1404()));
            } catch (Exception e) when (HandleException(e)) {
                return string.Empty;
            }
        }

        private void SubscribeConfigurationChanges() {
            this.RemoveConfigurationChangedHandler(new ConfigurationChangedHandler(OnConfigurationChanged));
            this.AddConfigurationChangedHandler(new ConfigurationChangedHandler(OnConfigurationChanged));
        }

        private Task OnConfigurationChanged(IConfigurationChangedArgs args) {
            m_configID = args.ConfigurationID;
            m_configName = args.ConfigurationName;
            return Task.CompletedTask;
        }

        public async Task SetConfigurationAsync(string value) {
            await DoRemoteFunctionAsync(GetMemberName(StringTable.GetString1405()), value);
            m_configID = null;
            m_configName = null;
        }

        public async Task AdjustRouteAsync(bool adjust, CommentRecord route = null) {
            this.SetIsTracing(adjust);
            await DoRemoteFunctionAsync(GetMemberName(StringTable.GetString1406()), adjust, route);
        }

        private TimeSpan? m_traceInterval;
        public async Task<TimeSpan> GetTraceIntervalAsync() {
            if (m_traceInterval != null) { return m_traceInterval.Value; }
            try {
                this.RemoveTraceIntervalChangedHandler(new TraceIntervalChangedHandler(OnTraceIntervalChanged));
                this.AddTraceIntervalChangedHandler(new TraceIntervalChangedHandler(OnTraceIntervalChanged));
                return (TimeSpan)(m_traceInterval = await DoRemoteFunctionAsync<TimeSpan>(GetMemberName(StringTable.GetString1407())));
            } catch (Exception e) when (HandleException(e)) {
                return default(TimeSpan);
            }
        }

        public TimeSpan GetTraceInterval() {
            if (m_traceInterval.HasValue) { return m_traceInterval.Value; }
            try {
                this.RemoveTraceIntervalChangedHandler(new TraceIntervalChangedHandler(OnTraceIntervalChanged));
                this.AddTraceIntervalChangedHandler(new TraceIntervalChangedHandler(OnTraceIntervalChanged));
                m_traceInterval = DoRemoteFunction<TimeSpan>(GetMemberName(StringTable.GetString1101()));
                return m_traceInterval.GetValueOrDefault();
            } catch (Exception e) when (HandleException(e)) {
                return default(TimeSpan);
            }
        }

        private Task OnTraceIntervalChanged(ITraceIntervalChangedArgs args) {
            m_traceInterval = args.Interval;
            return Task.CompletedTask;
        }

        public async Task SetTraceIntervalAsync(TimeSpan value) {
            await DoRemoteFunctionAsync(StringTable.GetString1408(), value);
        }

        private string m_sentinelName;
        public void SetSentinelName(string value) { m_sentinelName = value; }

        public string GetSentinelName() {
            if (string.IsNullOrEmpty(m_sentinelName)) {
                m_sentinelName = DoRemoteFunction<string>(GetMemberName(StringTable.GetString1102()));
            }
            return m_sentinelName;
        }

        public async Task<string> GetSentinelNameAsync() {
            if (string.IsNullOrEmpty(m_sentinelName)) {
                m_sentinelName = await DoRemoteFunctionAsync<string>(GetMemberName(StringTable.GetString1409()));
            }
            return m_sentinelName;
        }

        public int FindHostByIP(IPAddress addr) {
            return DoRemoteFunction<int>(GetMemberName(StringTable.GetString1103()), addr);
        }

        public string GetOriginalTargetWithAlias() {
            return DoRemoteFunction<string>(GetMemberName(StringTable.GetString1104()));
        }

        public async Task<Seldevel.Model.IHost> GetHostByIDAsync(int hostId) {
            return (await GetHostsAsync(new int[1] { hostId }))?.FirstOrDefault();
        }

        public Seldevel.Model.IHost GetHost(int hostId) {
            Seldevel.Model.IHost value = GetHosts(new int[1] { hostId }).FirstOrDefault();
            return value;
        }

        public async Task<IComment> GetCommentAsync(DateTime when, double delta) {
            return await DoRemoteFunctionAsync<IComment>(GetMemberName(StringTable.GetString1410()), when, delta);
        }

        public async Task<IList<IComment>> GetCommentsAsync() {
            return await DoRemoteFunctionAsync<IList<IComment>>(GetMemberName(StringTable.GetString1411()));
        }

        public override void SetTransport(IClientTransport transport) {
            base.SetTransport(transport);
        }

        public async Task<IComment> UpdateCommentAsync(IComment comment, CommentAction action) {
            return await DoRemoteFunctionAsync<IComment>(GetMemberName(StringTable.GetString1412()), comment, action);
        }

        public bool HasBeenPersisted() {
            return DoRemoteFunction<bool>(GetMemberName(StringTable.GetString1105()));
        }

        public IHost[] GetHosts(int[] hostIds) {
            if (!m_subscribedForNameResolutions) {
                m_subscribedForNameResolutions = true;
                this.AddHostListChangedHandler(new HostNameChangedHandler(OnHostNameResolved));
            }
            var remaining = this.GetMissingHostIDs(hostIds);
            if (remaining.Length > 0) {
                m_hostNameSem.Wait();
                try {
                    remaining = this.GetMissingHostIDs(hostIds);
                    if (remaining.Length > 0) {
                        IHost[] hosts = DoRemoteFunction<IHost[]>(StringTable.GetString1106(), (object)remaining);
                        SaveHosts(hosts);
                    }
                } finally {
                    m_hostNameSem.Release();
                }
            }
            return this.GetCachedHosts(hostIds);
        }

        public async Task<Seldevel.Model.IHost[]> GetHostsAsync(int[] hostIds) {
            if (!m_subscribedForNameResolutions) {
                m_subscribedForNameResolutions = true;
                this.AddHostListChangedHandler(new HostNameChangedHandler(OnHostNameResolved));
            }
            var remaining = this.GetMissingHostIDs(hostIds);
            if (remaining.Length > 0) {
                await m_hostNameSem.WaitAsync();
                try {
                    remaining = this.GetMissingHostIDs(hostIds);
                    if (remaining.Length > 0) {
                        IHost[] hosts = await DoRemoteFunctionAsync<IHost[]>(StringTable.GetString1106(), (object)remaining);
                        SaveHosts(hosts);
                    }
                } finally {
                    m_hostNameSem.Release();
                }
            }
            return this.GetCachedHosts(hostIds);
        }

        private void SaveHosts(IHost[] hosts) {
            lock (m_hosts) {
                foreach (var host in hosts) {
                    if (host != null && !m_hosts.ContainsKey(host.HostID)) {
                        m_hosts.Add(host.HostID, host);
                    }
                }
            }
        }

        private int[] GetMissingHostIDs(int[] hostIds) {
            var remaining = new List<int>();
            lock (m_hosts) {
                for (int i = 0; i < hostIds.Length; i++) {
                    int hostId = hostIds[i];
                    if (!m_hosts.TryGetValue(hostId, out var host)) {
                        remaining.Add(hostId);
                    }
                }
            }
            return remaining.ToArray();
        }

        private Seldevel.Model.IHost[] GetCachedHosts(int[] hostIds) {
            IHost[] list = new IHost[hostIds.Length];
            lock (m_hosts) {
                for (int i = 0; i < hostIds.Length; i++) {
                    int hostId = hostIds[i];
                    if (m_hosts.TryGetValue(hostId, out IHost value)) {
                        list[i] = value;
                    } else {
                        list[i] = null;
                    }
                }
            }
            return list;
        }

        public int[] GetHostIDs() {
            return DoRemoteFunction<int[]>(GetMemberName(StringTable.GetString1107()));
        }

        public async Task<int[]> GetHostIDsAsync() {
            return await DoRemoteFunctionAsync<int[]>(StringTable.GetString1107());
        }

        private object m_hostEventsLock = new object();
        private Dictionary<int, IHostEvents> m_hostEvents = new Dictionary<int, IHostEvents>();

        public IHostEvents GetHostEvents(int hostId) {
            IHostEvents hostEvents = null;
            lock (m_hostEventsLock) {
                if (m_hostEvents.TryGetValue(hostId, out hostEvents)) {
                    return hostEvents;
                }
                hostEvents = DoRemoteFunction<IHostEvents>(GetMemberName(StringTable.GetString1108()), hostId);
                if (hostEvents != null) {
                    m_hostEvents.Add(hostId, hostEvents);
                }
            }
            return hostEvents;
        }

        public async Task<IList<IHost>> GetRouteHostsAtTime(DateTime date) {
            return await DoRemoteFunctionAsync<IList<IHost>>(GetMemberName(StringTable.GetString1413()), date);
        }

        public async Task ReResolveDnsNameAsync(int hostId) {
            await DoRemoteFunctionAsync(GetMemberName(StringTable.GetString1414()), hostId);
        }

        public async Task RenameHostAsync(int hostId, string aliasName) {
            if (m_hosts.TryGetValue(hostId, out var host)) {
                host.AliasName = aliasName;
            }
            await DoRemoteFunctionAsync(GetMemberName(StringTable.GetString1415()), hostId, aliasName);
        }

        private Dictionary<string, string> m_customValues = new Dictionary<string, string>();

        public string[] FindCustomKeys(string pattern) {
            lock (m_customValues) {
                return m_customValues.Where(s => s.Key.StartsWith(pattern) && !string.IsNullOrEmpty(s.Value)).Select(s => s.Key).ToArray();
            }
        }

        public string GetCachedValue(string key) {
            lock (m_customValues) {
                return m_customValues[key];
            }
        }

        public async Task SetCustomValueAsync(int hostId, string column, string value) {
            string sessionKey = column + StringTable.GetString115() + hostId;
            bool hadPreviousValue;
            string previousValue;
            lock (m_customValues) {
                hadPreviousValue = m_customValues.TryGetValue(sessionKey, out previousValue);
                m_customValues[sessionKey] = value;
            }
            try {
                await DoRemoteFunctionAsync(GetMemberName(StringTable.GetString1416()), hostId, column, value);
            } catch (Exception) {
                lock (m_customValues) {
                    if (hadPreviousValue) {
                        m_customValues[sessionKey] = previousValue;
                    } else {
                        m_customValues.Remove(sessionKey);
                    }
                }
                throw;
            }
        }

        public async Task<string> GetCustomValueAsync(int hostId, string column) {
            string sessionKey = column + StringTable.GetString115() + hostId;
            lock (m_customValues) {
                if (m_customValues.TryGetValue(sessionKey, out string result2)) {
                    return result2;
                }
            }
            string result = await DoRemoteFunctionAsync<string>(StringTable.GetString1109(), hostId, column);
            lock (m_customValues) {
                m_customValues[sessionKey] = result;
            }
            return result;
        }

        public string GetCustomValue(int hostId, string column) {
            string sessionKey = column + StringTable.GetString115() + hostId;
            lock (m_customValues) {
                if (m_customValues.TryGetValue(sessionKey, out string result2)) {
                    return result2;
                }
            }
            string result = DoRemoteFunction<string>(GetMemberName(StringTable.GetString1109()), hostId, column);
            lock (m_customValues) {
                m_customValues[sessionKey] = result;
            }
            return result;
        }

        public async Task<string> GetCsvStringAsync(bool delimitRows, string delimiter, long from, long to) {
            return await DoRemoteFunctionAsync<string>(GetMemberName(StringTable.GetString1417()), delimitRows, delimiter, from, to);
        }

        public void SetHostHasAlert(int hostId, bool value) {
            DoRemoteFunction(GetMemberName(StringTable.GetString1110()), hostId, value);
        }

        private bool m_subscribedForAlertChanges;
        private Dictionary<int, bool> m_alertStates = new Dictionary<int, bool>();

        public bool HostHasAlert(int hostId) {
            bool value = false;
            if (!m_subscribedForAlertChanges) {
                try {
                    m_subscribedForAlertChanges = true;
                    this.AddHostAlertHandler(new HostAlertChangedHandler(OnHostAlertChanged));
                    value = DoRemoteFunction<bool>(GetMemberName(StringTable.GetString1111()), hostId);
                    m_alertStates[hostId] = value;
                } catch (Exception e) when (HandleException(e)) {
                }
                return value;
            }
            m_alertStates.TryGetValue(hostId, out value);
            return value;
        }

        private void OnHostAlertChanged(IHostHasAlertChangedArgs args) {
            m_alertStates[args.HostID] = args.HasAlert;
        }

        public async Task PersistEntitiesAsync(string directoryPath) {
            await DoRemoteFunctionAsync(GetMemberName(StringTable.GetString1418()), directoryPath);
        }

        public bool RequiresEntireDataAggregation() {
            return DoRemoteFunction<bool>(GetMemberName(StringTable.GetString1112()));
        }

        public async Task ProcessSampleSetAggregationAsync(ProgressInfo progressCallback = null) {
            await DoRemoteFunctionAsync(GetMemberName(StringTable.GetString1419()), progressCallback);
        }

        public bool IsUsingCustomColumnValues() {
            return DoRemoteFunction<bool>(GetMemberName(StringTable.GetString1113()));
        }

        public async Task<IList<IQualityEventPS>> FindBelowQualityEventsAsync(int hostId, DateTime start, DateTime end, IQualityDefPS qualityDef, float qualityLevel, CancellationToken ct) {
            return await DoRemoteFunctionAsync<IList<IQualityEventPS>>(GetMemberName(StringTable.GetString1420()), hostId, start, end, qualityDef, qualityLevel, ct);
        }

        public async Task<IQualityEventPS> FindBestQualityEventAsync(int hostId, DateTime start, DateTime end, IQualityDefPS qualityDef, CancellationToken ct) {
            return await DoRemoteFunctionAsync<IQualityEventPS>(GetMemberName(StringTable.GetString1421()), hostId, start, end, qualityDef, ct);
        }

        public async Task<IQualityEventPS> FindWorstQualityEventAsync(int hostId, DateTime start, DateTime end, IQualityDefPS qualityDef, float qualityLevel, CancellationToken ct) {
            return await DoRemoteFunctionAsync<IQualityEventPS>(GetMemberName(StringTable.GetString1422()), hostId, start, end, qualityDef, qualityLevel, ct);
        }

        public async Task<IList<IQualityTransitionPS>> FindQualityTransitionsAsync(int hostId, DateTime start, DateTime end, IQualityDefPS qualityDef, CancellationToken ct) {
            return await DoRemoteFunctionAsync<IList<IQualityTransitionPS>>(GetMemberName(StringTable.GetString1423()), hostId, start, end, qualityDef, ct);
        }

        public async Task<string> GetTextHistoryDataAsync(DateTime start, DateTime end, int[] hostIDs, CancellationToken ct = default) {
            return await DoRemoteFunctionAsync<string>(GetMemberName(StringTable.GetString1424()), start, end, hostIDs, ct);
        }

        public async Task<string> GetHtmlHistoryDataAsync(DateTime start, DateTime end, int[] hostIDs, CancellationToken ct = default) {
            return await DoRemoteFunctionAsync<string>(GetMemberName(StringTable.GetString1425()), start, end, hostIDs, ct);
        }

        public async Task<CollectorStatus> CloseAsync(bool cleanup) {
            try {
                m_status = CollectorStatus.Closed;
                foreach (var handler in m_collectorStatusChangedHandlers.Keys) {
                    await handler(new CollectorStatusEventArgs() { CollectorID = this.GetCollectorID(), NewStatus = CollectorStatus.Closed, Action = CollectorAction.Closed, FirstTimeStarted = false });
                }
                await DoRemoteFunctionAsync(GetMemberName(StringTable.GetString1426()), cleanup);
                return CollectorStatus.Closed;
            } catch (Exception e) when (HandleException(e)) {
                return CollectorStatus.Closed;
            } finally {
                this.Dispose();
            }
        }

        public IEnumerable<WaitableMessageBase> GetWaitableMessages() {
            return _waitableMessages.Select(m => m.Value);
        }
    }
}
