using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using App.Networking;
using CacheEntries;
using Events;
using Events2;
using Remoting;
using Utils;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Collector
{
    /// <summary>The <see cref="ICollector"/> members: events, lifecycle, hosts, modes, comments and data reads.</summary>
    public partial class CollectorService
    {
        #region Events

        public event Action<string> UINotice { add => this.logHandler += value; remove => this.logHandler -= value; }
        public event Events2.HostChangedHandler PersistenceModeChanged { add => this.hostChanged += value; remove => this.hostChanged -= value; }
        public event DynamicDnsModeHandler DynamicDnsModeChanged { add => this.faulted += value; remove => this.faulted -= value; }
        public event CommentsChangedHandler CommentsChangedAsync { add => this.connected += value; remove => this.connected -= value; }
        public event HostNameChangedHandler HostNameChangedAsync { add => this.hostNameChanged += value; remove => this.hostNameChanged -= value; }
        public event ConfigurationChangedHandler ConfigurationChangedAsync { add => this.syncHandler += value; remove => this.syncHandler -= value; }
        public event TraceHopHandler TraceHopEventAsync { add => this.traceHop += value; remove => this.traceHop -= value; }
        public event TraceCompleteHandler TraceCompleteEventAsync { add => this.traceComplete += value; remove => this.traceComplete -= value; }
        public event TraceIntervalChangedHandler TraceIntervalChangedAsync { add => this.retryHandler += value; remove => this.retryHandler -= value; }
        public event StatusChangedHandler StatusChangedAsync { add => this.completed += value; remove => this.completed -= value; }
        public event HostAlertChangedHandler HostHasAlertChanged { add => this.hostAlertChanged += value; remove => this.hostAlertChanged -= value; }
        public event AlertHandler FinalHopOnlyChangedAsync { add => this.alertChanged += value; remove => this.alertChanged -= value; }
        public event TargetHostChangedHandler TargetHostChanged { add => this.disconnected += value; remove => this.disconnected -= value; }
        public event CustomColumnChangedHandler CustomColumnChanged { add => this.customColumnChanged += value; remove => this.customColumnChanged -= value; }

        public void AddConfigurationChanged(ConfigurationChangedHandler value) => this.syncHandler += value;
        public void RemoveConfigurationChanged(ConfigurationChangedHandler value) => this.syncHandler -= value;
        public void AddActiveChanged(Func<CollectorService, Hosts, Task> value) => this.hostResolver += value;
        public void AddStatusUpdated(Func<Seldevel.Controller.CollectorStatusEventArgs, CollectorService, Task> value) => this.statusUpdated += value;
        public void RemoveStatusUpdated(Func<Seldevel.Controller.CollectorStatusEventArgs, CollectorService, Task> value) => this.statusUpdated -= value;
        public void AddClosed(Func<CollectorService, bool, Task> value) => this.activeChanged += value;
        public void RemoveClosed(Func<CollectorService, bool, Task> value) => this.activeChanged -= value;

        #endregion

        #region Lifecycle

        public Task<CollectorStatus> StartAsync() => this.Start();

        /// <summary>Raises the status change (the short name of <see cref="RaiseStatusChangedAsync"/>).</summary>
        private Task A(CollectorAction action, bool firstTimeStarted) => this.RaiseStatusChangedAsync(action, firstTimeStarted);

        private Task RaiseActionAsync(CollectorAction action) => this.RaiseStatusChangedAsync(action, false);

        /// <summary>
        /// Attaches the collector to its stored session: the store becomes its persistence session,
        /// the session's hosts are loaded into the collector's host set, and the session's modes apply.
        /// </summary>
        public async Task AttachSessionAsync(ICollectorOptions session)
        {
            this.persistenceSession = session ?? throw new ArgumentNullException(nameof(session));
            if (this.statusSource == null)
                this.statusSource = session.Controller;
            await session.AttachHost(this.hosts);
            this.fullRoute = !session.Pinned;
        }

        /// <summary>The reader of the session's aggregated records (its store's scan result).</summary>
        private Task<IHistoryReader> LoadSessionAsync() => this.StatusSource().GetScanResult(this.Session().Id);

        /// <summary>Re-resolves the target name now (the dynamic-DNS check's short name).</summary>
        private Task W() => this.WaitForPingAsync(true);

        private Task CheckTargetIpChangeAsync() => this.WaitForPingAsync(true);

        /// <summary>Aggregates the collector's stored samples (a background pass).</summary>
        private Task v() => this.ProcessSampleSetAggregationAsync(null);

        public Task ProcessSampleSetAggregationAsync(ProgressInfo progressInfo = null) => this.CollectLoop(progressInfo);

        public bool RequiresEntireDataAggregation() => this.statusSource != null && this.Status() != CollectorStatus.Closed;

        public void SetLicenseStatusProvider(Func<LicenseStatusMode> provider) => this.configSource.SetLicenseStatusProvider(provider);

        /// <summary>The restart after a route-mode change: the next trace starts at once with the new depth.</summary>
        private void T()
        {
            if (this.status != CollectorStatus.Running || this.mode == CollectorMode.Magneto || this.transferQueue == null || this.snapshot == null)
                return;
            this.transferQueue.Unsubscribe(this.collectorId);
            this.transferQueue.A(this.snapshot.CreateReport(true));
        }

        public async Task SetTraceIntervalAsync(TimeSpan interval)
        {
            if (interval <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(interval));
            if (this.interval == interval)
                return;
            this.interval = interval;
            this.settings.TraceInterval = interval;
            T();
            if (this.retryHandler != null)
                await this.retryHandler(new TraceIntervalChangedArgs { CollectorID = this.collectorId, Interval = interval });
        }

        public Task AdjustRouteAsync(bool showFullRoute, CommentRecord comment = null) => this.ApplyFinalHopOnlyAsync(showFullRoute, comment);

        #endregion

        #region Configuration

        public string GetConfigurationName() => this.configurationName;
        public Task<string> GetConfigurationNameAsync() => Task.FromResult(this.configurationName);
        public string GetConfigurationID() => this.configurationId;
        public Task<string> GetConfigurationIDAsync() => Task.FromResult(this.configurationId);

        /// <summary>Takes the engine settings of the configuration with that id (the ping server's list).</summary>
        public async Task SetConfigurationAsync(string configID)
        {
            var configuration = PingServerService.d()?.GetServerConfiguration(configID);
            if (configuration == null)
                return;
            this.configurationId = configuration.ID;
            this.configurationName = configuration.Name;
            var previous = this.interval;
            this.settings = configuration.Engine ?? new CollectorSettings();
            if (this.settings.TraceInterval > TimeSpan.Zero)
                this.interval = this.settings.TraceInterval;
            if (this.syncHandler != null)
                await this.syncHandler(new ConfigurationChangedArgs { CollectorID = this.collectorId, ConfigurationID = this.configurationId, ConfigurationName = this.configurationName });
            if (previous != this.interval && this.retryHandler != null)
                await this.retryHandler(new TraceIntervalChangedArgs { CollectorID = this.collectorId, Interval = this.interval });
        }

        #endregion

        #region Modes

        public Task SetPersistenceModeAsync(SessionPersistenceMode newMode) => this.ChangePersistenceModeAsync(newMode);

        public Task SetDynamicDnsModeAsync(DynamicDnsMode newMode) => this.ChangeDynamicDnsModeAsync(newMode);

        public bool HasBeenPersisted() => this.persistenceSession != null && this.CurrentPersistenceMode != SessionPersistenceMode.AdHoc;

        #endregion

        #region Hosts

        public IHost TargetHost => this.hosts.TargetHost;

        public IHost GetTargetHost() => this.hosts.TargetHost;

        public IHost GetHost(int hostID) => this.hosts.GetHostByHostID(hostID);

        public IHost[] GetHosts(int[] hostIDs) => (hostIDs ?? Array.Empty<int>()).Select(id => (IHost)this.hosts.GetHostByHostID(id)).ToArray();

        public int[] GetHostIDs() => this.hosts.GetHosts().Select(h => h.HostID).ToArray();

        /// <summary>The id of the host with that address, or 0.</summary>
        public int FindHostByIP(IPAddress ip)
        {
            if (ip == null)
                return 0;
            return this.hosts.GetHosts().FirstOrDefault(h => ip.Equals(h.IPAddress))?.HostID ?? 0;
        }

        /// <summary>Whether <paramref name="address"/> is the target's current address.</summary>
        private bool A(IPAddress address) => address != null && address.Equals(this.PrimaryHost()?.IPAddress);

        /// <summary>The target as typed, with the target host's alias when it has one.</summary>
        public string GetOriginalTargetWithAlias()
        {
            var alias = this.hosts.TargetHost?.AliasName;
            return string.IsNullOrEmpty(alias) ? this.originalTarget : alias + " (" + this.originalTarget + ")";
        }

        /// <summary>The hosts of the route in use at <paramref name="time"/>.</summary>
        public async Task<IList<IHost>> GetRouteHostsAtTime(DateTime time)
        {
            using (await this.profiler.EnterAsync(nameof(GetRouteHostsAtTime)))
            {
                var samples = this.profiler.Timestamps.c();
                for (int i = samples.Count - 1; i >= 0; i--)
                {
                    if (samples[i].Time <= time)
                        return samples[i].Reference.C().Select(kv => (IHost)kv.Value).ToList();
                }
            }
            if (this.persistenceSession == null)
                return new List<IHost>();
            var route = await this.persistenceSession.ReadRecord(this.profiler, this.hosts, time);
            return route == null ? new List<IHost>() : route.C().Select(kv => (IHost)kv.Value).ToList();
        }

        public Task ReResolveDnsNameAsync(int hostID)
        {
            var host = this.hosts.GetHostByHostID(hostID);
            if (host != null)
                this.hosts.BeginResolveDnsName(this.resolver, host);
            return Task.CompletedTask;
        }

        public async Task RenameHostAsync(int hostID, string newName)
        {
            var host = this.hosts.GetHostByHostID(hostID);
            if (host == null)
                return;
            await this.hosts.SetAliasNameAsync(host, newName);
        }

        public async Task SetCustomValueAsync(int hostID, string key, string val)
        {
            var host = this.hosts.GetHostByHostID(hostID);
            if (host == null)
                return;
            lock (this.customValues)
            {
                if (!this.customValues.TryGetValue(hostID, out var values))
                    this.customValues[hostID] = values = new Dictionary<string, string>();
                if (val == null)
                    values.Remove(key);
                else
                    values[key] = val;
                host.CustomLabels = new Dictionary<string, string>(values);
            }
            await this.SubmitSessionAsync(host);
            this.customColumnChanged?.Invoke();
        }

        public string GetCustomValue(int hostID, string key)
        {
            lock (this.customValues)
            {
                if (this.customValues.TryGetValue(hostID, out var values) && values.TryGetValue(key, out var val))
                    return val;
            }
            var labels = this.hosts.GetHostByHostID(hostID)?.CustomLabels;
            return labels != null && labels.TryGetValue(key, out var label) ? label : null;
        }

        public bool IsUsingCustomColumnValues()
        {
            lock (this.customValues)
                return this.customValues.Values.Any(v => v.Count > 0) || this.hosts.GetHosts().Any(h => h.CustomLabels?.Count > 0);
        }

        #endregion

        #region Comments

        public Task<IComment> UpdateCommentAsync(IComment comment, CommentAction action) => this.ApplyCommentAsync(comment, action);

        public async Task<IList<IComment>> GetCommentsAsync()
        {
            var comments = await this.GetCommentsAsync(-1L);
            return comments.Cast<IComment>().ToList();
        }

        /// <summary>The comment nearest <paramref name="date"/> within <paramref name="maxDiffMinutes"/>, or null.</summary>
        public async Task<IComment> GetCommentAsync(DateTime date, double maxDiffMinutes)
        {
            var comments = await this.GetCommentsAsync();
            return comments
                .Where(c => Math.Abs((c.Date - date).TotalMinutes) <= maxDiffMinutes)
                .OrderBy(c => Math.Abs((c.Date - date).Ticks))
                .FirstOrDefault();
        }

        #endregion

        #region Data reads

        /// <summary>The time range of the collector's data: from its first sample (stored or in memory) to its newest.</summary>
        public IDateTimeRange GetDataTemporals()
        {
            var samples = this.profiler.Timestamps.c();
            DateTime start = this.startedAt;
            DateTime end = this.lastSeenTime;
            if (samples.Count > 0)
            {
                if (start == default(DateTime) || samples[0].Time < start)
                    start = samples[0].Time;
                var last = samples[samples.Count - 1].Time;
                if (last > end)
                    end = last;
            }
            if (end < start)
                end = start;
            return new DateTimeRange(start, end);
        }

        public Task<IDateTimeRange> GetDataTemporalsAsync() => Task.FromResult(this.GetDataTemporals());

        public Task EnsureSampleRangeLoadedAsync(DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad, CancellationToken cancellationToken = default(CancellationToken))
            => this.SyncRangeAsync(startTime, endTime, extraSamplesBefore, maxSamplesToLoad, cancellationToken);

        /// <summary>The samples between two times, stored and in memory, oldest first.</summary>
        private async Task<IEnumerable<Sample>> A(DateTime start, DateTime end, CancellationToken token)
            => await this.GetSamplesReverseChrono(start, end, token);

        private Task<IEnumerable<Sample>> ExportSamplesAsync(ExportOptions options, int max, CancellationToken token) => this.GetSamples(options, token, max);
        private Task<IEnumerable<Sample>> QuerySamplesAsync(ExportOptions options, int max, CancellationToken token) => this.GetSamples(options, token, max);
        private Task<IEnumerable<Sample>> GetExportSamplesAsync(ExportOptions options, int max, CancellationToken token) => this.GetSamples(options, token, max);

        public Task<string> GetCsvStringAsync(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd)
            => this.ExportAsStringAsync(wideFormat, dateFormat, focusDateStart, focusDateEnd);

        public Task WriteToStreamAsync(System.IO.Stream output, bool wideFormat, string dateFormat, ExportOptions options, CancellationToken token = default(CancellationToken))
            => this.WriteExportAsync(output, wideFormat, dateFormat, options, token);

        public Task<IDataPointBuckets> GetDataPointBucketsAtSizeAsync(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter, CancellationToken cancellationToken = default(CancellationToken))
        {
            var machine = new BucketLoadState
            {
                TaskBuilder = AsyncTaskMethodBuilder<IDataPointBuckets>.Create(),
                Collector = this,
                BucketCount = hostID,
                StartTime = startTime,
                EndTime = endTime,
                Period = ticksPerPoint,
                Descending = includeJitter,
                IsPartial = false,
                CancelToken = cancellationToken,
                State = -1
            };
            machine.TaskBuilder.Start(ref machine);
            return machine.TaskBuilder.Task;
        }

        public Task<IList<IQualityEventPS>> FindBelowQualityEventsAsync(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS, float belowThreshold, CancellationToken cancelToken)
        {
            var machine = new QualityEventsState
            {
                TaskBuilder = AsyncTaskMethodBuilder<IList<IQualityEventPS>>.Create(),
                Collector = this,
                Channel = hostId,
                Start = startTime,
                Timestamp = endTime,
                Definition = qualityPS,
                Threshold = belowThreshold,
                CancelToken = cancelToken,
                State = -1
            };
            machine.TaskBuilder.Start(ref machine);
            return machine.TaskBuilder.Task;
        }

        public Task<IQualityEventPS> FindBestQualityEventAsync(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS, CancellationToken cancelToken)
        {
            var machine = new QualityEventState
            {
                TaskBuilder = AsyncTaskMethodBuilder<IQualityEventPS>.Create(),
                Collector = this,
                Channel = hostId,
                Start = startTime,
                End = endTime,
                Definition = qualityPS,
                CancelToken = cancelToken,
                State = -1
            };
            machine.TaskBuilder.Start(ref machine);
            return machine.TaskBuilder.Task;
        }

        public Task<IQualityEventPS> FindWorstQualityEventAsync(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS, float bestQualityScore, CancellationToken cancelToken)
        {
            var machine = new ThresholdEventState
            {
                TaskBuilder = AsyncTaskMethodBuilder<IQualityEventPS>.Create(),
                Collector = this,
                Channel = hostId,
                Start = startTime,
                End = endTime,
                Definition = qualityPS,
                Threshold = bestQualityScore,
                CancelToken = cancelToken,
                State = -1
            };
            machine.TaskBuilder.Start(ref machine);
            return machine.TaskBuilder.Task;
        }

        public Task<IList<IQualityTransitionPS>> FindQualityTransitionsAsync(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS, CancellationToken cancelToken)
        {
            var machine = new QualityTransitionsState
            {
                TaskBuilder = AsyncTaskMethodBuilder<IList<IQualityTransitionPS>>.Create(),
                Collector = this,
                Channel = hostId,
                Start = startTime,
                End = endTime,
                Definition = qualityPS,
                CancelToken = cancelToken,
                State = -1
            };
            machine.TaskBuilder.Start(ref machine);
            return machine.TaskBuilder.Task;
        }

        public Task<string> GetTextHistoryDataAsync(DateTime start, DateTime end, int[] previousRouteHosts, CancellationToken cancellationToken = default(CancellationToken))
        {
            var machine = new ReportBuilderState
            {
                TaskBuilder = AsyncTaskMethodBuilder<string>.Create(),
                Collector = this,
                Start = start,
                End = end,
                HostIds = previousRouteHosts,
                CancelToken = cancellationToken,
                State = -1
            };
            machine.TaskBuilder.Start(ref machine);
            return machine.TaskBuilder.Task;
        }

        public Task<string> GetHtmlHistoryDataAsync(DateTime start, DateTime end, int[] previousRouteHosts, CancellationToken cancellationToken = default(CancellationToken))
            => this.BuildReportAsync(start, end, cancellationToken, previousRouteHosts);

        /// <summary>Persists an ad-hoc session (the store keeps it from now on).</summary>
        public Task PersistEntitiesAsync(string progressLoaderID) => this.SetPersistenceModeAsync(SessionPersistenceMode.PersistLocally);

        #endregion
    }
}
