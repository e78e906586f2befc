/*
 * Keeps a session's list of host connections in step with a summary object and a ping server, and
 * turns the summary's events into PathTraceUpdate notifications for a display. Summary events for
 * trace hops, host changes, renames, configuration and status update the matching rows and raise
 * SummaryChanged. After Attach, those updates are queued and drained through the caller's
 * dispatcher. Start runs a loop that waits on a signal and then calls RefreshHostStatsAsync. That
 * call loads statistics for the hosts queued in m_queue, or for every row when the refresh-all key
 * is queued, then rescales and resorts the rows. Timeline callbacks and RequestSync queue that key
 * and set the signal, and Dispose cancels the loop and detaches the handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using A;
using App.Common;
using App.Strings;
using CacheEntries;
using Collector;
using Events;
using Events2;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace Sessions
{
    public partial class TraceSession2 : MonitorContext
    {
        public delegate void SummaryChangedHandler(PathTraceUpdate update);
        public delegate void HostChangeHandler(PathTraceUpdate update);
        /// <summary>
        /// Receives work that has to run on the caller's side, such as a UI thread; Attach stores
        /// it and OnDirtyChanged passes ProcessUIUpdate through it.
        /// </summary>
        public delegate void ActionDispatcher(Action action);

        #region events

        /// <summary>
        /// Raised by ApplySort only when sorting actually changed the order of the rows.
        /// </summary>
        public event ObjectHandler SortChanged;
        /// <summary>
        /// Raised once per affected host by OnSummaryChangedAsync and NotifyHostUpdated; Attach
        /// subscribes OnDirtyChanged to it.
        /// </summary>
        public event SummaryChangedHandler SummaryChanged;
        public event CompletionHandler SummaryRenamed;
        /// <summary>
        /// Forwarded from the summary after any matching row's IP address has been updated, and
        /// raised even when no row matched.
        /// </summary>
        public event TargetHostChangedHandler TargetHostChanged;
        /// <summary>
        /// Awaited after the rows of the affected collector have taken the new configuration name.
        /// </summary>
        public event Func<IConfigurationChangedArgs, Task> ConfigurationChanged;

        #endregion events

        #region properties

        /// <summary>
        /// Cancelled only in Dispose; both RefreshLoopAsync and RefreshHostStatsAsync check it and
        /// stop early.
        /// </summary>
        private CancellationTokenSource m_cts = new CancellationTokenSource();
        /// <summary>
        /// Pending refresh work keyed by host session key, so repeated requests for one host
        /// collapse into one entry; the m_UI_queueGuid key with a null value asks for every row.
        /// </summary>
        private ConcurrentDictionary<string, ProxyConnection> m_queue = new ConcurrentDictionary<string, ProxyConnection>();
        /// <summary>
        /// A fresh GUID string per instance, used only as the refresh-all marker key in m_queue.
        /// </summary>
        private string m_UI_queueGuid = Guid.NewGuid().ToString();
        /// <summary>
        /// Set by anything that queues refresh work; RefreshLoopAsync awaits it and then resets it.
        /// </summary>
        private readonly Signal m_UIUpdateAlarm = new Signal();
        /// <summary>
        /// Throttling delay the refresh loop applies before each wait when the timeline is not
        /// real-time; defaults to 50 ms.
        /// </summary>
        private TimeSpan m_aps = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// The session's connections, each a collector and host pair that lookups find by collector
        /// id, or session id, plus host id.
        /// </summary>
        private SyncList<ProxyConnection> m_errorsHosts = new SyncList<ProxyConnection>();

        private string m_configurationId;
        private TimeSpan m_refreshInterval;
        private ISummary m_summary;
        private ActionDispatcher m_dispatcher;
        private HostChangeHandler m_onUpdate;
        private Action m_onUI;
        /// <summary>
        /// Created by Attach, so it stays null until then; Dispose uses that to decide whether
        /// OnDirtyChanged was subscribed.
        /// </summary>
        private ConcurrentQueue<PathTraceUpdate> m_UIUpdateQueue;
        /// <summary>
        /// 0 when no drain is scheduled, 1 while ProcessUIUpdate is pending or running;
        /// CompareExchange lets only one caller schedule it.
        /// </summary>
        private int m_UIUpdateInterlock;
        private bool m_isStarted;

        /// <summary>
        /// Largest row scale, recomputed after each refresh pass; every row is rescaled against it.
        /// </summary>
        public float MaxScale;

        /// <summary>
        /// A zero or negative span turns off the delay in RefreshLoopAsync.
        /// </summary>
        public TimeSpan CollectorUpdateFrequency
        {
            get { return m_aps; }
            set { m_aps = value; }
        }

        /// <summary>
        /// True when the list holds at least one non-null connection.
        /// </summary>
        public bool HasConnections
        {
            get { return m_errorsHosts.Find(item => item != null) != null; }
        }

        /// <summary>
        /// True when any row's note text is non-empty; null entries count as having no note.
        /// </summary>
        public bool AnyRowHasText
        {
            get { return m_errorsHosts.Any(item => !string.IsNullOrEmpty(item != null ? item.Context.GetNote() : null)); }
        }

        public override HostMonitor Context { get; protected set; }

        public LicenseStatusMode LicenseStatus { get; private set; }

        public ColumnDef SortColumn { get; private set; }

        public bool SortDescending { get; private set; }

        /// <summary>
        /// SyncRunningCollectorsAsync does nothing unless this is true.
        /// </summary>
        public bool AllTargetsSelected
        {
            get { return m_summary.IsAllTargets; }
        }

        /// <summary>
        /// Falls back to a localized default text when no summary is set.
        /// </summary>
        public string SessionName
        {
            get
            {
                if (m_summary != null)
                {
                    return m_summary.Name;
                }
                return StringTable.GetString10();
            }
        }

        public string SessionUniqueId
        {
            get { return m_summary.UniqueID; }
        }

        #endregion properties

        /// <summary>
        /// Wires up the HostMonitor context and subscribes to the summary and timeline events. The
        /// refresh loop does not run until Start is called, and no update reaches a display until
        /// Attach is called.
        /// </summary>
        public TraceSession2(IPingServer pingServer, ISummary summary, DisplaySettings displaySettings, GeneralSettings generalSettings, ColumnDefCollection columns, LicenseStatusMode licenseStatus)
            : base(pingServer, displaySettings, generalSettings)
        {
            PingServer = pingServer;
            m_summary = summary;
            LicenseStatus = licenseStatus;
            m_configurationId = m_summary.ConfigurationID;
            base.SetDefaultColumn(columns.GetDefaultColumn());
            SetColumnDefs(columns);
            Context = new HostMonitor(pingServer, this, true, LicenseStatus);
            // Lets the HostMonitor ask for a host's sample count, which GetSampleCount answers
            // through FindHost.
            Context.SampleCounter = new HostMonitor.SampleCountProvider(GetSampleCount);
            Context.AddErrorRaised(new App.Common.ErrorHandler(OnFailed));
            Context.AddCollectorChanged(new Action<ConnectionSettings>(OnCollectorChanged));
            m_summary.TraceHopEventAsync += new TraceEventHandler(OnTraceHopAsync);
            m_summary.HostNameResolvedAsync += new HostNameChangedHandler(OnHostNameResolvedAsync);
            m_summary.TargetHostChanged += new TargetHostChangedHandler(OnCollectorTargetHostChanged);
            m_summary.SummaryChangedAsync += new HostAddedHandler(OnSummaryChangedAsync);
            m_summary.SummaryRenamedAsync += new CompletionHandler(OnSummaryRenamedAsync);
            m_summary.CollectorConfigurationChangedAsync += new ConfigurationChangedHandler(OnConfigurationChangedAsync);
            m_summary.CollectorStatusChangedAsync += new ErrorRaisedHandler(OnCollectorStatusChangedAsync);
            Timeline.AddWindowChanged(new Action(OnWindowChanged));
            Timeline.AddRefreshRequested(new Action(OnRefreshRequested));
            Timeline.AddFollowingChanged(new Action(OnFollowingChanged));
        }

        #region methods

        /// <summary>
        /// Wraps the list's Snapshot() result in a read-only view for callers.
        /// </summary>
        public ReadOnlyCollection<ProxyConnection> GetConnections()
        {
            return m_errorsHosts.Snapshot().AsReadOnly();
        }

        /// <summary>
        /// Returns whatever TryRead returns; when it succeeds, count holds the number of
        /// connections.
        /// </summary>
        public bool TryGetCollectorCount(out int count)
        {
            return m_errorsHosts.TryRead(items => items.Count, out count);
        }

        public bool RequiresEntireDataAggregation()
        {
            return m_summary.AnyRequireEntireDataAggregation();
        }

        public override string GetConfigurationId()
        {
            return m_configurationId;
        }

        /// <summary>
        /// The local id is set before the summary call, so GetConfigurationId reports the new id
        /// even if that call fails. Cancellation is swallowed, and any other error goes to
        /// OnFailed.
        /// </summary>
        public override async Task SetConfigurationIdAsync(string configurationId)
        {
            try
            {
                m_configurationId = configurationId;
                await m_summary.SetConfigIDAsync(configurationId).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                OnFailed(ex);
            }
        }

        public override TimeSpan GetRefreshInterval()
        {
            return m_refreshInterval;
        }

        /// <summary>
        /// The interval is only stored here; in this class only GetRefreshInterval reads it back.
        /// </summary>
        public override Task SetRefreshIntervalAsync(TimeSpan interval)
        {
            m_refreshInterval = interval;
            return Task.CompletedTask;
        }

        public async Task RenameAsync(string name)
        {
            await m_summary.SetNameAsync(name);
        }

        /// <summary>
        /// Matches the row by collector id and host id and writes the new IP address into it. The
        /// HostIPChanged update goes straight to m_onUpdate through the dispatcher, not through the
        /// UI queue, and only once Attach has been called.
        /// </summary>
        private void OnCollectorTargetHostChanged(ITargetHostChangedArgs e)
        {
            var eventData = new PathTraceUpdate();
            eventData.AddChange(SummaryChangeType.HostIPChanged);
            var host = m_errorsHosts.Find(item => item.GetCollectorId() == e.CollectorID && item.Host.HostID == e.HostID);
            if (host != null)
            {
                host.Host.IPAddress = e.IPAddress;
                eventData.AddHost(host);
                m_dispatcher?.Invoke(() => m_onUpdate(eventData));
            }
            TargetHostChanged?.Invoke(e);
        }

        /// <summary>
        /// One-shot: a second call throws, because m_isStarted is never cleared.
        /// </summary>
        public void Start()
        {
            if (m_isStarted)
            {
                throw new Exception(StringTable.GetString702());
            }
            m_isStarted = true;

            _ = Task.Factory.StartNew(new Func<Task>(RefreshLoopAsync), TaskCreationOptions.LongRunning); // use separate thread as not to mess up Async/Await
        }

        /// <summary>
        /// May be called only once, since a second call finds m_dispatcher set and throws. Updates
        /// raised before this call are not queued for the display.
        /// </summary>
        public void Attach(ActionDispatcher dispatcher, HostChangeHandler onUpdate, Action onUI)
        {
            if (m_dispatcher != null)
            {
                throw new Exception(StringTable.GetString703());
            }
            m_dispatcher = dispatcher;
            m_onUpdate = onUpdate;
            m_onUI = onUI;
            m_UIUpdateQueue = new ConcurrentQueue<PathTraceUpdate>();

            SummaryChanged += new SummaryChangedHandler(OnDirtyChanged);
        }

        /// <summary>
        /// A null update only reschedules the drain. For example, if three updates arrive while a
        /// drain is pending, all three are enqueued, each CompareExchange fails, and the pending
        /// ProcessUIUpdate delivers all three.
        /// </summary>
        private void OnDirtyChanged(PathTraceUpdate update)
        {
            if (update != null)
            {
                m_UIUpdateQueue.Enqueue(update);
            }
            if (m_dispatcher != null && Interlocked.CompareExchange(ref m_UIUpdateInterlock, 1, 0) == 0)
            {
                m_dispatcher?.Invoke(ProcessUIUpdate);
            }
        }

        /// <summary>
        /// Runs through the dispatcher. It calls m_onUpdate for each queued update, calls m_onUI
        /// once for the whole batch, then releases the interlock.
        /// </summary>
        private void ProcessUIUpdate()
        {
            while (m_UIUpdateQueue.Any())
            {
                if (m_UIUpdateQueue.TryDequeue(out var eventData))
                {
                    m_onUpdate(eventData);
                }
            }

            m_onUI();
            _ = Interlocked.CompareExchange(ref m_UIUpdateInterlock, 0, 1);

            // An update enqueued after the drain loop but before the interlock was released found
            // the interlock at 1 and scheduled nothing; this check schedules another drain for it.
            if (m_UIUpdateQueue.Any())
            {
                OnDirtyChanged(null);
            }
        }

        /// <summary>
        /// Returns 0 when there is no row for the host or the row has no context.
        /// </summary>
        private int GetSampleCount(IHost host, string collectorId)
        {
            int? count = FindHost(collectorId, host.HostID)?.Context?.GetSampleCount();
            return count.GetValueOrDefault();
        }

        /// <summary>
        /// Acts only when the context has no hosts. UnfrozenAlarm becomes FrozenAlarm, and the
        /// default state turns following on.
        /// </summary>
        private void OnCollectorChanged(ConnectionSettings settings)
        {
            if (!Context.HasHosts())
            {
                if (Timeline.GetState() == StateCodes.ControllerState.UnfrozenAlarm)
                {
                    Timeline.SetState(StateCodes.ControllerState.FrozenAlarm);
                    return;
                }
                if (Timeline.GetState() == default(StateCodes.ControllerState))
                {
                    Timeline.SetFollowing(true);
                }
            }
        }

        /// <summary>
        /// Goes through the summary's hosts one at a time; each FindHostAsync creates a row when
        /// the collector exists on the ping server.
        /// </summary>
        public async Task ResolveAllHostsAsync()
        {
            foreach (var item in m_summary.Hosts)
            {
                await FindHostAsync(item.CollectorID, item.HostID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Touches only rows whose configuration name differs, so a repeated event with the same
        /// name produces no host updates.
        /// </summary>
        private async Task OnConfigurationChangedAsync(IConfigurationChangedArgs e)
        {
            var changed = m_errorsHosts.FindAll(item => item.GetCollectorId() == e.CollectorID && item.Context.GetConfigurationName() != e.ConfigurationName);
            foreach (var host in changed)
            {
                host.Context.SetConfigurationName(e.ConfigurationName);
                NotifyHostUpdated(host);
            }
            if (ConfigurationChanged != null)
            {
                await ConfigurationChanged(e);
            }
        }

        /// <summary>
        /// As with configuration changes, only rows whose status differs are updated and announced.
        /// </summary>
        private Task OnCollectorStatusChangedAsync(ICollectorStatusEventArgs e)
        {
            var changed = m_errorsHosts.FindAll(item => item.GetCollectorId() == e.CollectorID && item.Context.GetStatus() != e.NewStatus);
            foreach (var host in changed)
            {
                host.Context.SetStatus(e.NewStatus);
                NotifyHostUpdated(host);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Passes the new name to the summary through RenameAsync, then awaits any SummaryRenamed
        /// subscriber with both names.
        /// </summary>
        private async Task OnSummaryRenamedAsync(string previousName, string name)
        {
            await RenameAsync(name);
            if (SummaryRenamed != null)
            {
                await SummaryRenamed(previousName, name);
            }
        }

        /// <summary>
        /// A null stat makes ApplyHostStat refresh only the host fields, and it notifies only if
        /// they changed.
        /// </summary>
        private Task OnHostNameResolvedAsync(IHostNameResolutionArgs e)
        {
            var host = FindHost(e.CollectorID, e.HostID);
            if (host != null)
            {
                ApplyHostStat(host, null);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Chooses the affected rows by change type. The default type resolves or creates the row,
        /// HostRemoved drops matching rows without closing their collector, other types with a
        /// positive host id use the existing row, and otherwise every row of the collector is used.
        /// Errors go to OnFailed.
        /// </summary>
        private async Task OnSummaryChangedAsync(ISummaryChangedEventArgs e)
        {
            try
            {
                List<ProxyConnection> lc_hosts = new List<ProxyConnection>();
                if (e.ChangeType == default(SummaryChangeType))
                {
                    var changedSession = await FindHostAsync(e.CollectorID, e.HostID).ConfigureAwait(false);
                    lc_hosts.Add(changedSession);
                }
                else if (e.ChangeType == SummaryChangeType.HostRemoved)
                {
                    // Iterates a snapshot so that RemoveConnectionAsync can remove items while the
                    // loop runs.
                    foreach (var item in m_errorsHosts.Snapshot())
                    {
                        if (item.Host.HostID == e.HostID && item.GetCollectorId() == e.CollectorID)
                        {
                            await RemoveConnectionAsync(item, false);
                            lc_hosts.Add(item);
                        }
                    }
                }
                else if (e.HostID > 0)
                {
                    var errorsHost = m_errorsHosts.Find(item => item.Host.HostID == e.HostID && item.GetCollectorId() == e.CollectorID);
                    if (errorsHost != null)
                    {
                        lc_hosts.Add(errorsHost);
                    }
                }
                else if (!string.IsNullOrEmpty(e.CollectorID))
                {
                    lc_hosts = m_errorsHosts.FindAll(item => item.GetCollectorId() == e.CollectorID);
                }

                if (SummaryChanged != null)
                {
                    foreach (var host in lc_hosts)
                    {
                        // The handler is copied into a local so that an unsubscribe between the
                        // check and the call cannot leave a null delegate.
                        var handler = SummaryChanged;
                        if (handler != null)
                        {
                            var update = new PathTraceUpdate();
                            update.AddHost(host);
                            update.AddChange(e.ChangeType);
                            handler(update);
                        }
                    }
                }
                lc_hosts = null;
            }
            catch (Exception ex)
            {
                OnFailed(ex);
            }
        }

        /// <summary>
        /// Cancellation is swallowed; any other exception reaches the caller.
        /// </summary>
        public async Task RemoveAllHostsAsync(string sessionID)
        {
            try
            {
                await m_summary.RemoveAllHostsFromSessionAsync(sessionID);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Only asks the summary to remove the host; the local row is dropped in
        /// OnSummaryChangedAsync when a HostRemoved event arrives, not here.
        /// </summary>
        public async Task RemoveHostAsync(ProxyConnection errorsHost)
        {
            if (errorsHost != null)
            {
                await m_summary.RemoveHostAsync(errorsHost.GetCollectorId(), errorsHost.Host.HostID);
            }
        }

        /// <summary>
        /// With closeCollector set, the collector is closed before the row is dropped; every call
        /// in this class passes false.
        /// </summary>
        private async Task RemoveConnectionAsync(ProxyConnection errorsHost, bool closeCollector)
        {
            if (closeCollector)
            {
                await errorsHost.GetCollector().CloseAsync(false);
            }
            m_errorsHosts.Remove(errorsHost);
        }

        /// <summary>
        /// Queues a refresh of all rows when the state is Unfrozen or UnfrozenAlarm, or when it is
        /// default or FrozenAlarm and not following. For example, FrozenAlarm with following on
        /// queues nothing.
        /// </summary>
        private void OnWindowChanged()
        {
            if (Timeline.GetState() == StateCodes.ControllerState.Unfrozen
                || Timeline.GetState() == StateCodes.ControllerState.UnfrozenAlarm
                || ((Timeline.GetState() == default(StateCodes.ControllerState) || Timeline.GetState() == StateCodes.ControllerState.FrozenAlarm) && !Timeline.IsFollowing()))
            {
                m_queue.TryAdd(m_UI_queueGuid, null);
                m_UIUpdateAlarm.Set();
            }
        }

        private void OnRefreshRequested()
        {
            m_queue.TryAdd(m_UI_queueGuid, null);
            m_UIUpdateAlarm.Set();
        }

        /// <summary>
        /// Queues a full refresh only when following is switched on.
        /// </summary>
        private void OnFollowingChanged()
        {
            if (Timeline.IsFollowing())
            {
                m_queue.TryAdd(m_UI_queueGuid, null);
                m_UIUpdateAlarm.Set();
            }
        }

        /// <summary>
        /// Host id 0 is ignored. For a known host, the latest time only moves forward. In real-time
        /// mode only this host's session key is queued, and the trace is always handed to
        /// Context.HandleTrace.
        /// </summary>
        private Task OnTraceHopAsync(string sender, ITraceEventArgs e)
        {
            if (e.HostID != 0)
            {
                var host = FindHost(e.CollectorID, e.HostID);
                if (host != null)
                {
                    if (Timeline.GetLatestTime() < e.TraceDate)
                    {
                        Timeline.SetLatestTime(e.TraceDate);
                    }
                    if (Timeline.IsRealTime())
                    {
                        m_queue.TryAdd(host.GetSessionKey(), host);
                        m_UIUpdateAlarm.Set();
                    }
                    Context.HandleTrace(e, true);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates a trace on the ping server and looks its collector up by the returned id,
        /// throwing with that id appended if the lookup fails. The collector's target host is then
        /// added to the session.
        /// </summary>
        public async Task<ICollector> CreateCollectorAsync(string name, string address, IPAddress ip, string eth, TimeSpan timeSpan, bool isRetry = true)
        {
            string sessionID = await PingServer.CreateNewTraceAsync(name, ip, address, eth, timeSpan, null, isRetry).ConfigureAwait(false);
            var collector = await PingServer.GetCollectorByIDAsync(sessionID).ConfigureAwait(false);

            if (collector == null)
            {
                throw new Exception(StringTable.GetString1251() + sessionID);
            }

            await AddHostAsync(collector.CollectorID, collector.TargetHost.HostID).ConfigureAwait(false);

            return collector;
        }

        /// <summary>
        /// The summary is told about the host only when a row was found or created for it.
        /// </summary>
        public async Task<ProxyConnection> AddHostAsync(string sessionID, int hostId)
        {
            var host = await FindHostAsync(sessionID, hostId).ConfigureAwait(false);
            if (host != null)
            {
                await m_summary.AddHostAsync(sessionID, hostId);
            }
            return host;
        }

        /// <summary>
        /// Returns null when the collector is unknown. GetHost may return null, in which case
        /// GetOrCreateConnection falls back to the target host.
        /// </summary>
        private async Task<ProxyConnection> FindHostAsync(string collectorId, int hostId)
        {
            ProxyConnection result = null;
            var collector = await PingServer.GetCollectorByIDAsync(collectorId).ConfigureAwait(false);
            if (collector != null)
            {
                IHost host = collector.GetHost(hostId);
                result = GetOrCreateConnection(collector, host);
            }
            return result;
        }

        /// <summary>
        /// Rows are deduplicated on SessionID plus host id, and FindOrAdd calls the factory only
        /// when no row matches. It throws when the collector id is empty or the host id is 0. When
        /// host is null the collector's target host is used and marked as the target.
        /// </summary>
        private ProxyConnection GetOrCreateConnection(ICollector collector, IHost host)
        {
            if (collector == null)
            {
                return null;
            }

            bool isTargetHost = false;
            if (host == null)
            {
                host = collector.TargetHost;
                isTargetHost = true;
            }
            else
            {
                isTargetHost = collector.TargetHost == host;
            }

            ProxyConnection result = null;
            if (host != null)
            {
                if (string.IsNullOrEmpty(collector.CollectorID))
                {
                    throw new Exception(StringTable.GetString704());
                }
                if (host.HostID == 0)
                {
                    throw new Exception(StringTable.GetString705());
                }

                var configurationName = collector.GetConfigurationName();
                var status = collector.GetStatus();
                var sentinelName = collector.GetSentinelName();

                var hosts = m_errorsHosts.FindOrAdd(item => item.GetSessionId() == collector.SessionID && item.Host.HostID == host.HostID, () => new[]
                {
                    new ProxyConnection(host, collector, isTargetHost, configurationName, status, sentinelName)
                });

                result = hosts.FirstOrDefault();

                // Extends the timeline's latest time to the collector's data end. When the latest
                // time is DateTime.MaxValue, it is replaced even if the collector's end is
                // earlier.
                if (Timeline.GetLatestTime() < collector.GetDataTemporals().End || Timeline.GetLatestTime() == DateTime.MaxValue)
                {
                    Timeline.SetLatestTime(collector.GetDataTemporals().End);
                }
            }
            return result;
        }

        public async Task StartCollectorAsync(ProxyConnection errorsHost)
        {
            await errorsHost.GetCollector().StartAsync();
        }

        public async Task PauseCollectorAsync(ProxyConnection errorsHost)
        {
            await errorsHost.GetCollector().PauseAsync();
        }

        /// <summary>
        /// Closes the collector and removes the host from the context; the row stays in
        /// m_errorsHosts.
        /// </summary>
        public async Task CloseAndNotifyAsync(ProxyConnection errorsHost)
        {
            await errorsHost.GetCollector().CloseAsync(false);
            Context.RemoveHost(errorsHost.Host);
        }

        public bool ContainsCollector(string id)
        {
            return m_errorsHosts.Any(item => item.GetCollectorId() == id);
        }

        /// <summary>
        /// Throws when no row matches the ids; otherwise it loads the host's tracker with its data
        /// range.
        /// </summary>
        public async Task<HostLatencyTracker> GetHostStatAsync(int hostId, string collectorId)
        {
            var host = FindHost(collectorId, hostId);
            if (host == null)
            {
                throw new Exception(StringTable.GetString1252());
            }
            return await ResolveStatAsync(host);
        }

        public async Task ReResolveHostAsync(ICollector collector, IHost host)
        {
            var errorsHost = FindHost(collector.CollectorID, host.HostID);
            if (errorsHost != null)
            {
                await errorsHost.GetCollector().ReResolveDnsNameAsync(host.HostID);
            }
        }

        /// <summary>
        /// Errors, including those from FindHost's argument checks, go to OnFailed rather than to
        /// the caller.
        /// </summary>
        public async Task RenameHostAsync2(ICollector collector, IHost host, string name)
        {
            try
            {
                var errorHost = FindHost(collector.CollectorID, host.HostID);
                if (errorHost != null)
                {
                    await errorHost.GetCollector().RenameHostAsync(host.HostID, name);
                }
            }
            catch (Exception ex)
            {
                OnFailed(ex);
            }
        }

        public async Task<HostLatencyTracker> ResolveStatAsync(ProxyConnection errorsHost)
        {
            return await LoadDataRangeAsync(errorsHost.GetCollector(), errorsHost.Host);
        }

        /// <summary>
        /// Returns null when the context has no tracker; otherwise the collector's data range
        /// becomes the tracker's start and end times.
        /// </summary>
        public async Task<HostLatencyTracker> LoadDataRangeAsync(ICollector collector, IHost host)
        {
            var tracker = await Context.GetHostAsync(host, collector.CollectorID);
            if (tracker != null)
            {
                var range = await tracker.GetCollector().GetDataTemporalsAsync();
                tracker.SetEndTime(range.End);
                tracker.SetStartTime(range.Start);
            }
            return tracker;
        }

        /// <summary>
        /// Requires a non-empty collector id and a non-zero host id and returns null when nothing
        /// matches. An InvalidOperationException from Find is rethrown with both ids in the
        /// message.
        /// </summary>
        public ProxyConnection FindHost(string collectorId, int hostId)
        {
            if (string.IsNullOrEmpty(collectorId))
            {
                throw new Exception(StringTable.GetString706());
            }
            if (hostId == 0)
            {
                throw new Exception(StringTable.GetString707());
            }
            try
            {
                return m_errorsHosts.Find(item => item.GetCollectorId() == collectorId && item.Host.HostID == hostId);
            }
            catch (InvalidOperationException ex)
            {
                throw new Exception(string.Format(StringTable.GetString708(), collectorId, hostId), ex);
            }
        }

        /// <summary>
        /// Cancels first and then sets the signal, so a loop blocked in WaitAsync wakes and sees
        /// the cancellation. OnDirtyChanged is removed only if Attach ran, and the summary is
        /// disposed only when it is a SummaryProxy.
        /// </summary>
        public override void Dispose()
        {
            m_cts.Cancel();
            m_UIUpdateAlarm.Set();
            m_summary.TraceHopEventAsync -= new TraceEventHandler(OnTraceHopAsync);
            m_summary.HostNameResolvedAsync -= new HostNameChangedHandler(OnHostNameResolvedAsync);
            m_summary.SummaryChangedAsync -= new HostAddedHandler(OnSummaryChangedAsync);
            m_summary.TargetHostChanged -= new TargetHostChangedHandler(OnCollectorTargetHostChanged);
            m_summary.SummaryRenamedAsync -= new CompletionHandler(OnSummaryRenamedAsync);
            m_summary.CollectorConfigurationChangedAsync -= new ConfigurationChangedHandler(OnConfigurationChangedAsync);
            if (m_UIUpdateQueue != null)
            {
                SummaryChanged -= new SummaryChangedHandler(OnDirtyChanged);
            }
            if (m_summary is SummaryProxy)
            {
                m_summary.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// Only for all-targets sessions: closed rows are dropped without closing their collector,
        /// then a target-host row is added for each running collector not already listed.
        /// </summary>
        public async Task SyncRunningCollectorsAsync()
        {
            if (!AllTargetsSelected)
            {
                return;
            }

            foreach (var closed in m_errorsHosts.FindAll(item => item.Context.GetStatus() == CollectorStatus.Closed))
            {
                await RemoveConnectionAsync(closed, false);
            }

            string[] runningIds = PingServer.GetRunningCollectorsIDs();
            foreach (string id in runningIds)
            {
                var existing = m_errorsHosts.Find(item => item.GetCollector().CollectorID == id);
                if (existing != null)
                {
                    continue;
                }
                var collector = await PingServer.GetCollectorByIDAsync(id);
                if (collector != null)
                {
                    GetOrCreateConnection(collector, collector.TargetHost);
                }
            }
        }

        /// <summary>
        /// Queues the refresh-all key and runs the refresh on the caller's own flow, not through
        /// the loop.
        /// </summary>
        public async Task ForceRefreshAsync()
        {
            m_queue.TryAdd(m_UI_queueGuid, null);
            await RefreshHostStatsAsync();
        }

        /// <summary>
        /// Asks the loop for a full refresh without waiting for it.
        /// </summary>
        public void RequestSync()
        {
            m_queue.TryAdd(m_UI_queueGuid, null);
            m_UIUpdateAlarm.Set();
        }

        /// <summary>
        /// When the refresh-all key is present, every row is refreshed and the queue is cleared.
        /// For example, a queue holding hosts A and B plus that key refreshes all rows once and
        /// ends empty. Otherwise only the queued hosts are refreshed.
        /// </summary>
        public async Task RefreshHostStatsAsync()
        {
            var updatedHosts = new List<ProxyConnection>();
            foreach (var pair in m_queue)
            {
                ProxyConnection removed;
                if (m_queue.TryRemove(m_UI_queueGuid, out removed))
                {
                    updatedHosts = m_errorsHosts.Snapshot();
                    m_queue.Clear();
                    break;
                }
                if (m_queue.TryRemove(pair.Key, out removed))
                {
                    updatedHosts.Add(removed);
                }
            }

            foreach (var host in updatedHosts)
            {
                DateTime from = Timeline.GetWindowStart();
                DateTime to = Timeline.GetWindowEnd();
                // In the Unfrozen state, the query starts from DateTime.MinValue, so the
                // statistics cover all data up to the window end.
                if (Timeline.GetState() == StateCodes.ControllerState.Unfrozen)
                {
                    from = DateTime.MinValue;
                }

                var stats = await host.GetCollector().GetTraceStatsByHostIDsAsync(new[] { host.Host.HostID }, from, to, GetColumnDefs().StatDefs.GetStatIds(), default(CancellationToken));
                // A missing result from a closed collector skips that host; for any other status
                // it falls through and is not applied.
                if (stats == null)
                {
                    var status = await host.GetCollector().GetStatusAsync();
                    if (status == CollectorStatus.Closed)
                    {
                        continue;
                    }
                }

                if (m_cts.IsCancellationRequested)
                {
                    return;
                }

                // Statistics are applied only when exactly one entry came back for the single
                // requested host id.
                if (stats?.Stats?.Length == 1)
                {
                    stats.SetStatDefs(GetColumnDefs().StatDefs);
                    ApplyHostStat(host, stats.Stats[0]);
                }
            }

            if (updatedHosts.Any())
            {
                float maxScale = m_errorsHosts.MaxOf(item => item.Context.GetScale());
                if (maxScale != MaxScale)
                {
                    MaxScale = maxScale;
                }
                // FindAll calls NeedsRescale on every row, so each row's ApplyScale runs with the
                // new MaxScale. Rows for which it returns true are then announced.
                m_errorsHosts.FindAll(NeedsRescale).ForEach(OnRescaled);
                ReapplySort();
            }
        }

        /// <summary>
        /// With the default 50 ms, non-real-time refreshes run at most about twenty times a second,
        /// less the refresh time. The signal is reset after the wait, so a signal set during a
        /// refresh makes the next wait return at once. Errors go to OnFailed and the loop keeps
        /// running.
        /// </summary>
        private async Task RefreshLoopAsync()
        {
            while (!m_cts.IsCancellationRequested)
            {
                if (CollectorUpdateFrequency.Ticks > 0 && !Timeline.IsRealTime())
                {
                    await Task.Delay(CollectorUpdateFrequency);
                }

                await m_UIUpdateAlarm.WaitAsync();
                m_UIUpdateAlarm.Reset();
                if (m_cts.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    await RefreshHostStatsAsync();
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    OnFailed(ex);
                }
            }
        }

        /// <summary>
        /// Does nothing when SummaryChanged has no subscribers; otherwise it sends one HostUpdated
        /// update for the host.
        /// </summary>
        private void NotifyHostUpdated(ProxyConnection host)
        {
            var handler = SummaryChanged;
            if (handler == null)
            {
                return;
            }
            var update = new PathTraceUpdate();
            update.AddHost(host);
            update.AddChange(SummaryChangeType.HostUpdated);
            handler(update);
        }

        /// <summary>
        /// The hop-count value comes from the stat's definitions and is 0 when the stat or its
        /// definitions are missing. Host fields update whenever a host is present, stat fields only
        /// for a non-null stat, and an update is raised only if either one reported a change.
        /// </summary>
        public void ApplyHostStat(ProxyConnection host, IRouteHostStat stat)
        {
            bool statChanged = false;
            bool hostChanged = false;
            GridRow row = host.Context;
            ushort? statValue = stat == null ? null : stat.StatDefs?.GetHopCountDef().GetValue(stat, (ushort)0);
            ushort value = statValue.GetValueOrDefault();
            if (host.Host != null)
            {
                hostChanged = row.UpdateHost(value, host.IsSecure, host.Host);
            }
            if (stat != null)
            {
                statChanged = row.UpdateStat(stat);
                row.SetStatValue(value);
            }
            if (statChanged | hostChanged)
            {
                NotifyHostUpdated(host);
            }
        }

        /// <summary>
        /// Sorts again with the stored column and direction; nothing happens before the first
        /// ApplySort.
        /// </summary>
        public void ReapplySort()
        {
            if (SortColumn != null)
            {
                ApplySort(SortColumn, SortDescending);
            }
        }

        /// <summary>
        /// A StatusColumn is stored as a StatusSortColumn, but the passed column is the primary
        /// comparer. Three fallback columns, looked up by name, break ties unless one of them is
        /// the primary itself. RowIdComparer comes last, so rows that are equal on every column
        /// still get a fixed order.
        /// </summary>
        public void ApplySort(ColumnDef column, bool descending)
        {
            if (column is StatusColumn)
            {
                SortColumn = new StatusSortColumn();
            }
            else
            {
                SortColumn = column;
            }
            SortDescending = descending;

            if (SortColumn != null)
            {
                string[] fallbackNames = new string[] { StringTable.GetString74(), StringTable.GetString75(), StringTable.GetString492() };
                var comparers = new List<IComparer<GridRow>> { (IComparer<GridRow>)column };
                foreach (string name in fallbackNames)
                {
                    ColumnDef fallback = GetColumnDefs().FindColumn(name);
                    if (fallback != null && !ReferenceEquals(column, fallback))
                    {
                        comparers.Add((IComparer<GridRow>)fallback);
                    }
                }
                comparers.Add(new RowIdComparer());
                bool changed = m_errorsHosts.Sort(new CompositeComparer(comparers, descending));
                if (changed)
                {
                    SortChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// A positive configured scale is returned unchanged. Otherwise the result is the largest
        /// non-NaN scale value from the first statistic of each connection's target host over the
        /// current window.
        /// </summary>
        public async Task<float> ComputeMaxScaleAsync()
        {
            if (Display.ScaleSampleTimesMS > 0)
            {
                return Display.ScaleSampleTimesMS;
            }

            float maxScale = 0f;
            foreach (var host in GetConnections())
            {
                var stats = await host.GetCollector().GetTraceStatsByHostIDsAsync(new[] { host.GetCollector().TargetHost.HostID }, Timeline.GetWindowStart(), Timeline.GetWindowEnd(), GetColumnDefs().StatDefs.GetStatIds(), default(CancellationToken));
                if (stats != null)
                {
                    stats.SetStatDefs(GetColumnDefs().StatDefs);
                }
                var stat = stats.Stats[0];
                if (!float.IsNaN(stat.StatDefs.GetScaleDef().GetValue(stat, 0f)))
                {
                    maxScale = Math.Max(stat.StatDefs.GetScaleDef().GetValue(stat, 0f), maxScale);
                }
            }
            return maxScale;
        }

        /// <summary>
        /// Builds three label and value rows: the session name, the number of connections, and the
        /// window range in local time formatted with a localized pattern and separator.
        /// </summary>
        public List<List<string>> BuildSummaryRows()
        {
            var rows = new List<List<string>> { new List<string> { StringTable.GetString709(), SessionName } };

            var countRow = new List<string> { StringTable.GetString710() };
            int count = GetConnections().Count;
            countRow.Add(count.ToString());
            rows.Add(countRow);

            var rangeRow = new List<string> { StringTable.GetString134() };
            DateTime time = Timeline.GetWindowStart().ToLocalTime();
            string start = time.ToString(StringTable.GetString60());
            string separator = StringTable.GetString61();
            time = Timeline.GetWindowEnd().ToLocalTime();
            rangeRow.Add(start + separator + time.ToString(StringTable.GetString60()));
            rows.Add(rangeRow);

            return rows;
        }

        /// <summary>
        /// Lists the collectors of rows whose collector status is not the default enum value.
        /// </summary>
        public IEnumerable<ICollector> GetCollectors()
        {
            return m_errorsHosts.FindAll(item => item.GetCollector().GetStatus() != default(CollectorStatus)).Select(item => item.GetCollector());
        }

        /// <summary>
        /// Case-insensitive substring search over the target hosts' names, then IP addresses, then
        /// alias names; the first match wins. For example, "10.0" matches by IP only when no host
        /// name contains it.
        /// </summary>
        public override bool TryGetCollector(string text, out ICollector collector)
        {
            collector = m_errorsHosts.Find(item => item.GetCollector().TargetHost.HostName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)?.GetCollector();
            if (collector != null)
            {
                return true;
            }
            collector = m_errorsHosts.Find(item => item.GetCollector().TargetHost.IPAddress.ToString().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)?.GetCollector();
            if (collector != null)
            {
                return true;
            }
            collector = m_errorsHosts.Find(item => item.GetCollector().TargetHost.AliasName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)?.GetCollector();
            if (collector != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Used as a FindAll filter; the return value of ApplyScale for MaxScale decides whether
        /// the row gets announced.
        /// </summary>
        private bool NeedsRescale(ProxyConnection host)
        {
            return host.Context.ApplyScale(MaxScale);
        }

        private void OnRescaled(ProxyConnection host)
        {
            NotifyHostUpdated(host);
        }

        #endregion methods
    }
}
