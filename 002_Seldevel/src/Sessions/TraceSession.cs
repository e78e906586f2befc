/*
 * Binds one monitoring session to at most one ICollector and relays that collector's data and
 * events to a RouteMonitor sample store, a HostMonitor and the session's own subscribers. The
 * constructor wires the store and the host monitor back to this session through delegates. The
 * store asks the session for the target host and for host membership, and the host monitor asks it
 * for sample slots. A collector arrives through InitializeCollectorAsync, CreateTraceAsync or
 * AttachCollectorAsync, which copy its configuration id, trace interval and data time span into
 * the session and subscribe to its events. DetachCollectorAsync reverses this and clears the field
 * so another collector can be attached. A configuration id, trace interval or persistence mode set
 * while no collector is attached is kept in fields and reaches the collector later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using App.Common;
using App.Strings;
using CacheEntries;
using Events;
using Events2;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
namespace Sessions
{
    public partial class TraceSession : MonitorContext
    {
        /// <summary>
        /// Read by the constructor and by both export methods to obtain the current EffectiveMode,
        /// so it must be set before any of them run.
        /// </summary>
        public Seldevel.Licensing.ILicenseService LicenseService;
        private event ActiveChangedHandler activeChanged;
        private event HostNameChangedHandler hostNameChanged;
        private event StatusChangedHandler statusChanged;
        private event Action<string> uiNotice;
        private event TargetHostChangedHandler targetHostChanged;
        private event TraceHopHandler traceHopEvent;
        private event Func<Seldevel.Controller.IConfigurationChangedArgs, Task> configurationChanged;
        private event TraceIntervalChangedHandler traceIntervalChanged;
        private event Action collectorAttached;
        /// <summary>
        /// Awaited at the end of AttachCollectorAsync, after the store has the collector and
        /// collectorAttached has fired; a null value is skipped.
        /// </summary>
        public Func<Task> ReadyHandler;
        private HostMonitor hosts;
        /// <summary>
        /// Persistence mode requested while no collector was attached; AttachCollectorAsync sends
        /// it to the next collector and then sets it back to null.
        /// </summary>
        private SessionPersistenceMode? pendingPersistenceMode;
        /// <summary>
        /// Starts true; SetActive changes it, and OnTraceEventAsync passes it to
        /// Hosts().HandleTrace for each trace event.
        /// </summary>
        private bool isActive;
        /// <summary>
        /// Holds the CP.D() result captured when the session was deactivated, so that reactivation
        /// calls CP.A(true) only if that result was true.
        /// </summary>
        private bool resumeOnActivate;
        private DelayedActionHandler options;
        private ICollector collector;
        private event Action<SessionPersistenceMode> persistenceModeChanged;
        private TimeSpan traceInterval;
        /// <summary>
        /// Last persistence mode known locally: set from the pending value when there is no
        /// collector, from the collector in GetPersistenceModeAsync, and set to null once a pending
        /// value has been sent.
        /// </summary>
        private SessionPersistenceMode? persistenceMode;
        private string configurationId;
        private RouteMonitor traceStore;
        private event Action<IHost> hostUpdated;

        /// <summary>
        /// CT and the base both receive the server. The trace store is given delegates to resolve
        /// the target host and to test host membership, and the host monitor gets the license's
        /// EffectiveMode and a SampleCounter that returns store slots. The same A method is
        /// registered for error events from both the store and the host monitor, and Dispose
        /// removes these registrations. The trace interval starts at the server default and is
        /// replaced once a collector attaches.
        /// </summary>
        public TraceSession(IPingServer server, ILicenseService licenseService, DisplaySettings displaySettings, GeneralSettings generalSettings, ColumnDefCollection columns, DelayedActionHandler delayedActions) : base(server, displaySettings, generalSettings)
        {
            this.isActive = true;
            this.SetOptions(delayedActions);
            this.CT = server;
            this.LicenseService = licenseService;
            base.A(columns.b());
            base.a(columns);
            this.SetTraceStore(new RouteMonitor(this, columns, null, 1f));
            this.TraceStore().SetCurrentHostSelector(new Func<IHost>(this.GetTargetHost));
            this.TraceStore().SetHostPredicate(new Func<IHost, bool>(this.ContainsHost));
            this.TraceStore().AddErrorRaised(new Action<Exception>(this.A));
            this.SetHosts(new HostMonitor(this.CT, this, false, this.LicenseService.GetCurrent().EffectiveMode));
            this.Hosts().AddErrorRaised(new App.Common.ErrorHandler(this.A));
            this.Hosts().AddCollectorChanged(new Action<ConnectionSettings>(this.OnCollectorChanged));
            this.Hosts().SampleCounter = new HostMonitor.SampleCountProvider(this.GetSampleCount);
            this.CP.E(new Action(this.OnRangeChanged));
            this.traceInterval = this.CT.GetDefaultTraceInterval();
        }
        /// <summary>
        /// Each Add/Remove pair below wraps a private event. Events coming from the collector reach
        /// these subscribers only when AttachCollectorAsync was called with attachEvents set to
        /// true.
        /// </summary>
        public void AddActiveChanged(ActiveChangedHandler handler)
        {
            this.activeChanged += handler;
        }
        public void RemoveActiveChanged(ActiveChangedHandler handler)
        {
            this.activeChanged -= handler;
        }
        public void AddHostNameChanged(HostNameChangedHandler handler)
        {
            this.hostNameChanged += handler;
        }
        public void RemoveHostNameChanged(HostNameChangedHandler handler)
        {
            this.hostNameChanged -= handler;
        }
        public void AddStatusChanged(StatusChangedHandler handler)
        {
            this.statusChanged += handler;
        }
        public void RemoveStatusChanged(StatusChangedHandler handler)
        {
            this.statusChanged -= handler;
        }
        public void AddUINotice(Action<string> handler)
        {
            this.uiNotice += handler;
        }
        public void RemoveUINotice(Action<string> handler)
        {
            this.uiNotice -= handler;
        }
        public void AddTargetHostChanged(TargetHostChangedHandler handler)
        {
            this.targetHostChanged += handler;
        }
        public void RemoveTargetHostChanged(TargetHostChangedHandler handler)
        {
            this.targetHostChanged -= handler;
        }
        public void AddTraceHopEvent(TraceHopHandler handler)
        {
            this.traceHopEvent += handler;
        }
        public void RemoveTraceHopEvent(TraceHopHandler handler)
        {
            this.traceHopEvent -= handler;
        }
        public void AddConfigurationChanged(Func<Seldevel.Controller.IConfigurationChangedArgs, Task> handler)
        {
            this.configurationChanged += handler;
        }
        public void RemoveConfigurationChanged(Func<Seldevel.Controller.IConfigurationChangedArgs, Task> handler)
        {
            this.configurationChanged -= handler;
        }
        public void AddTraceIntervalChanged(TraceIntervalChangedHandler handler)
        {
            this.traceIntervalChanged += handler;
        }
        public void RemoveTraceIntervalChanged(TraceIntervalChangedHandler handler)
        {
            this.traceIntervalChanged -= handler;
        }
        public void AddCollectorAttached(Action handler)
        {
            this.collectorAttached += handler;
        }
        public void RemoveCollectorAttached(Action handler)
        {
            this.collectorAttached -= handler;
        }
        public void AddPersistenceModeChanged(Action<SessionPersistenceMode> handler)
        {
            this.persistenceModeChanged += handler;
        }
        public void RemovePersistenceModeChanged(Action<SessionPersistenceMode> handler)
        {
            this.persistenceModeChanged -= handler;
        }
        public void AddHostUpdated(Action<IHost> handler)
        {
            this.hostUpdated += handler;
        }
        public void RemoveHostUpdated(Action<IHost> handler)
        {
            this.hostUpdated -= handler;
        }
        public DelayedActionHandler Options()
        {
            return this.options;
        }
        private void SetOptions(DelayedActionHandler value)
        {
            this.options = value;
        }
        /// <summary>
        /// Host, HostAddress, OriginalTarget, ConfigurationName, CollectorId and SessionId all
        /// return null when no collector is attached instead of throwing.
        /// </summary>
        public IHost Host()
        {
            return this.collector?.TargetHost;
        }
        public IPAddress HostAddress()
        {
            return this.Host()?.IPAddress;
        }
        public string OriginalTarget()
        {
            return this.collector?.OriginalTarget;
        }
        /// <summary>
        /// With no collector the null-conditional gives null, which is reported as Uninitialized.
        /// </summary>
        public Seldevel.Controller.CollectorStatus GetStatus2()
        {
            var status = this.collector?.GetStatus();
            return status ?? Seldevel.Controller.CollectorStatus.Uninitialized;
        }
        public string ConfigurationName()
        {
            return this.collector?.GetConfigurationName();
        }
        /// <summary>
        /// Returns a null Task, not a completed one, when no collector is attached, so awaiting the
        /// result then throws.
        /// </summary>
        public System.Threading.Tasks.Task<string> GetConfigurationNameAsync2()
        {
            return this.collector?.GetConfigurationNameAsync();
        }
        public bool HasCollector()
        {
            return this.collector != null;
        }
        /// <summary>
        /// A null status never equals Running, so this gives false when no collector is attached.
        /// </summary>
        public bool IsRunning()
        {
            return this.collector?.GetStatus() == Seldevel.Controller.CollectorStatus.Running;
        }
        public bool IsNotRunning()
        {
            return !IsRunning();
        }
        /// <summary>
        /// False when no collector or no address is available; true only for an InterNetworkV6
        /// address.
        /// </summary>
        public bool IsIPv6()
        {
            var clientAddress = this.HostAddress();

            if (clientAddress == null) return false;

            return clientAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
        }
        /// <summary>
        /// The id is always stored locally, so InitializeCollectorAsync can later push it to a new
        /// collector whose status is the default value.
        /// </summary>
        public async override Task ApplyConfigurationAsync(string configId)
        {
            this.configurationId = configId;

            if (this.HasCollector())
            {
                await this.collector.SetConfigurationAsync(configId);
            }
        }
        public override TimeSpan TraceInterval()
        {
            return this.traceInterval;
        }
        /// <summary>
        /// Changes only the local value, with no call to the collector; SetTraceIntervalAsync is
        /// the form that also forwards it.
        /// </summary>
        public void SetTraceInterval(TimeSpan interval)
        {
            this.traceInterval = interval;
        }
        public async override Task SetTraceIntervalAsync(TimeSpan interval)
        {
            this.traceInterval = interval;

            if (this.HasCollector())
            {
                // An exception from the collector is passed to A and not rethrown, so the local
                // interval stays changed even if the collector rejects it.
                try
                {
                    await this.collector.SetTraceIntervalAsync(interval);
                }
                catch (Exception e)
                {
                    this.A(e);
                }
            }
        }
        /// <summary>
        /// With a collector the mode is only forwarded and persistenceMode is not changed here; it
        /// is updated when GetPersistenceModeAsync or an attach reads it back.
        /// </summary>
        public async Task SetPersistenceModeAsync(SessionPersistenceMode mode)
        {
            if (this.HasCollector())
            {
                await this.collector.SetPersistenceModeAsync(mode);
            }
            else
            {
                this.pendingPersistenceMode = mode;
                this.SetPersistenceModeValue(this.pendingPersistenceMode);
            }
        }
        public string CollectorId()
        {
            return this.collector?.CollectorID;
        }
        public ICollector GetCollector()
        {
            return this.collector;
        }
        /// <summary>
        /// Queries the collector when one is attached and caches the answer in persistenceMode;
        /// otherwise it returns the pending mode, which is null if none was requested.
        /// </summary>
        public async Task<SessionPersistenceMode?> GetPersistenceModeAsync()
        {
            if (this.collector != null)
            {
                var mode = await this.collector.GetPersistenceModeAsync();
                SessionPersistenceMode? result = mode;
                this.SetPersistenceModeValue(result);
                return result;
            }
            return this.pendingPersistenceMode;
        }
        public SessionPersistenceMode? PersistenceMode()
        {
            return this.persistenceMode;
        }
        private void SetPersistenceModeValue(SessionPersistenceMode? mode)
        {
            this.persistenceMode = mode;
        }
        public override string ConfigurationId()
        {
            return this.configurationId;
        }
        public RouteMonitor TraceStore()
        {
            return this.traceStore;
        }
        private void SetTraceStore(RouteMonitor store)
        {
            this.traceStore = store;
        }
        public bool IsActive()
        {
            return this.isActive;
        }
        /// <summary>
        /// Returns early on no change, so activeChanged fires only on a real transition.
        /// Deactivating records CP.D(), and reactivating calls CP.A(true) only if that recorded
        /// value was true.
        /// </summary>
        public void SetActive(bool active)
        {
            if (this.isActive == active)
            {
                return;
            }
            this.isActive = active;
            if (this.isActive)
            {
                if (this.resumeOnActivate)
                {
                    this.CP.A(true);
                }
            }
            else
            {
                this.resumeOnActivate = this.CP.D();
            }
            this.activeChanged?.Invoke(this.isActive);
        }
        public string SessionId()
        {
            return this.collector?.SessionID;
        }
        public bool HasBeenPersisted()
        {
            return this.collector.HasBeenPersisted();
        }
        public async Task LoadCurrentHostAsync()
        {
            var targetParams = await this.Hosts().GetHostAsync(this.Host(), this.CollectorId());
        }
        /// <summary>
        /// A null argument does nothing, and a second collector while one is attached throws. The
        /// collector's configuration id and interval overwrite the session's values, a pending
        /// persistence mode is sent and cleared, and CP receives the collector's data start and
        /// end. Listeners, the store and ReadyHandler are told last, once the state is consistent.
        /// </summary>
        public async Task AttachCollectorAsync(ICollector newCollector, bool attachEvents = true)
        {
            if (newCollector != null)
            {
                if (this.collector != null)
                {
                    throw new Exception(StringTable.Mc());
                }
                // Assigned before the awaits below, so HasCollector and the other accessors
                // already see the new collector while the rest of the attach runs.
                this.collector = newCollector;
                this.configurationId = await this.collector.GetConfigurationIDAsync();
                this.traceInterval = await this.collector.GetTraceIntervalAsync();
                if (this.collector.RequiresEntireDataAggregation())
                {
                    this.CP.a(StateCodes.ControllerState.Of);
                    this.CP.A(TimeSpan.FromMinutes(5.0));
                    this.CP.A(true);
                }
                if (this.pendingPersistenceMode.HasValue)
                {
                    await this.collector.SetPersistenceModeAsync(this.pendingPersistenceMode.Value);
                    // The assignment expression passes null on, so both pendingPersistenceMode and
                    // persistenceMode become null after the pending mode is sent.
                    this.SetPersistenceModeValue(this.pendingPersistenceMode = null);
                }
                var dataTemporals = await newCollector.GetDataTemporalsAsync();
                this.CP.a(dataTemporals.Start);
                this.CP.A(dataTemporals.End);
                if (attachEvents)
                {
                    this.collector.TraceHopEventAsync += new TraceHopHandler(this.OnTraceEventAsync);
                    this.collector.HostHasAlertChanged += new HostAlertChangedHandler(this.OnHostAlertChanged);
                    this.collector.HostNameChangedAsync += new HostNameChangedHandler(this.OnHostNameResolvedAsync);
                    this.collector.StatusChangedAsync += new StatusChangedHandler(this.OnStatusChangedAsync);
                    this.collector.UINotice += new Action<string>(this.OnUINotice);
                    this.collector.PersistenceModeChanged += new HostChangedHandler(this.OnPersistenceModeChanged);
                    this.collector.ConfigurationChangedAsync += new ConfigurationChangedHandler(this.OnConfigurationChangedAsync);
                    this.collector.TraceIntervalChangedAsync += new TraceIntervalChangedHandler(this.OnTraceIntervalChangedAsync);
                    this.collector.TargetHostChanged += new TargetHostChangedHandler(this.OnTargetHostChanged);
                    this.collector.CustomColumnChanged += new CustomColumnChangedHandler(this.OnCustomColumnChanged);
                }
                // The collector is asked for its mode only when something is subscribed, and
                // subscribers get the current mode at once instead of waiting for a change.
                var mode_changed_func = this.persistenceModeChanged;
                if (mode_changed_func != null)
                {
                    var mode = await this.collector.GetPersistenceModeAsync();
                    mode_changed_func(mode);
                }
                this.TraceStore().SetCollector(this.collector);
                this.collectorAttached?.Invoke();
                if (this.ReadyHandler != null)
                {
                    await this.ReadyHandler();
                }
            }
        }
        private bool IsCurrentCollector(string collectorId)
        {
            return collectorId == this.CollectorId();
        }
        public async Task StartCollectorAsync()
        {
            await this.collector.StartAsync();
        }
        /// <summary>
        /// Does nothing without a collector or unless the collector reports Running, so calling it
        /// twice or on a paused collector is harmless.
        /// </summary>
        public async Task PauseCollectorAsync()
        {
            bool collector_present = HasCollector();
            if (collector_present)
            {
                CollectorStatus status = await collector.GetStatusAsync();
                if (status == CollectorStatus.Running)
                {
                    await collector.PauseAsync();
                }
            }
        }
        private void FlushHosts()
        {
            this.Hosts().FlushAll();
        }
        /// <summary>
        /// Throws if no collector is attached or if its id is null or whitespace; the two cases
        /// throw different StringTable messages.
        /// </summary>
        public IHost GetHost(int hostId)
        {
            if (!this.HasCollector())
            {
                throw new Exception(StringTable.gt());
            }
            if (string.IsNullOrWhiteSpace(this.CollectorId()))
            {
                throw new Exception(StringTable.gU());
            }
            return this.collector.GetHost(hostId);
        }
        /// <summary>
        /// The store is stopped and host trackers are disposed even when no collector is attached.
        /// The handlers are removed from the collector that CT returns for the current id, which
        /// works with new delegate instances because delegate equality compares target and method.
        /// The field is always cleared, so AttachCollectorAsync will then accept a new collector.
        /// </summary>
        public async Task DetachCollectorAsync(bool closeCollector)
        {
            this.TraceStore().Stop();
            this.Hosts().DisposeAll();
            if (this.HasCollector())
            {
                var found = await this.CT.GetCollectorByIDAsync(this.CollectorId());
                if (found != null)
                {
                    found.TraceHopEventAsync -= new TraceHopHandler(this.OnTraceEventAsync);
                    found.HostHasAlertChanged -= new HostAlertChangedHandler(this.OnHostAlertChanged);
                    found.HostNameChangedAsync -= new HostNameChangedHandler(this.OnHostNameResolvedAsync);
                    found.StatusChangedAsync -= new StatusChangedHandler(this.OnStatusChangedAsync);
                    found.UINotice -= new Action<string>(this.OnUINotice);
                    found.PersistenceModeChanged -= new HostChangedHandler(this.OnPersistenceModeChanged);
                    found.ConfigurationChangedAsync -= new ConfigurationChangedHandler(this.OnConfigurationChangedAsync);
                    found.TraceIntervalChangedAsync -= new TraceIntervalChangedHandler(this.OnTraceIntervalChangedAsync);
                    found.TargetHostChanged -= new TargetHostChangedHandler(this.OnTargetHostChanged);
                    found.CustomColumnChanged -= new CustomColumnChangedHandler(this.OnCustomColumnChanged);
                    if (closeCollector)
                    {
                        await found.CloseAsync(false);
                    }
                }
            }
            this.collector = null;
        }
        /// <summary>
        /// Removes the handlers registered in the constructor. Detaching runs on the thread pool
        /// without being awaited and with closeCollector false, so Dispose returns without waiting
        /// for the detach to finish.
        /// </summary>
        public override void Dispose()
        {
            this.CP.e(new Action(this.OnRangeChanged));
            this.Hosts().RemoveErrorRaised(new App.Common.ErrorHandler(this.A));
            this.Hosts().RemoveCollectorChanged(new Action<ConnectionSettings>(this.OnCollectorChanged));
            this.TraceStore().RemoveErrorRaised(new Action<Exception>(this.A));
            if (this.HasCollector())
            {
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                Task.Run(new Func<Task>(this.RunShutdownAsync));
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
            }
            base.Dispose();
            this.TraceStore().Shutdown();
            this.Hosts().Shutdown();
        }
        public Seldevel.Common.IDateTimeRange GetDataTemporals()
        {
            if (!this.HasCollector())
            {
                throw new Exception(StringTable.gu());
            }
            return this.collector.GetDataTemporals();
        }
        /// <summary>
        /// Unlike SaveTraceAsync, it passes default dates and a limit of -1 straight to
        /// SavePP2Async without replacing them with the CP range.
        /// </summary>
        public async Task WriteTraceAsync(Stream stream)
        {
            byte[] byte_data;
            
            byte_data = await this.CT.SavePP2Async(
                            this.CollectorId(),
                            default(DateTime),
                            default(DateTime),
                            -1,
                            this.LicenseService.GetCurrent().EffectiveMode
                        );
            await stream.WriteAsync(byte_data, 0, byte_data.Length);
        }

        /// <summary>
        /// Disposing the StreamWriter also closes q, so the caller's stream can't be used after
        /// this returns.
        /// </summary>
        public async Task WriteCsvAsync(Stream q, 
                            bool b_extras, 
                            string owner_session_id, 
                            long sidx, 
                            long tidx
                           )
        {
            using (var sw = new StreamWriter(q, Encoding.UTF8))
            {
                string csv = await this.collector.GetCsvStringAsync(b_extras,owner_session_id,sidx,tidx);

                await sw.WriteAsync(csv);
            }
        }
        public async Task<HostLatencyTracker> FindHostAsync(IHost host)
        {
            var routeHostTargetParams = this.Hosts();
            var routeHostTargetParams2 = await routeHostTargetParams.GetHostAsync(host, this.CollectorId());
            return routeHostTargetParams2;
        }
        /// <summary>
        /// A null hostIds requests stats for the whole trace, while an array requests only those
        /// host ids. SetStatDefs is called only on a non-null result.
        /// </summary>
        public async Task<IRouteHostStats> GetRouteStatsAsync(int[] hostIds, DateTime from, DateTime to)
        {
            IRouteHostStats routeHostStats = (hostIds == null) ? await this.collector.GetTraceStatsAsync(from, to, base.b().CUA.j()) : await this.collector.GetTraceStatsByHostIDsAsync(hostIds, from, to, base.b().CUA.j());
            if (routeHostStats != null)
            {
                routeHostStats.SetStatDefs(base.b().CUA);
            }
            return routeHostStats;
        }
        public async Task ReResolveDnsAsync(int hostId)
        {
            await this.collector.ReResolveDnsNameAsync(hostId);
        }
        public async Task RenameHostAsync(IHost host, string newName)
        {
            await this.collector.RenameHostAsync(host.HostID, newName);
        }
        /// <summary>
        /// Every listed host except the collector's target host has its trace removed; the
        /// comparison is by reference, since IHost is an interface.
        /// </summary>
        public void RebindHosts()
        {
            List<IHost> hosts_copy = this.Hosts().GetHosts();
            foreach (IHost h in hosts_copy)
            {
                if (h != this.collector.TargetHost)
                    this.Hosts().RemoveTraceById(h.HostID, this.collector.CollectorID);
            }
        }
        /// <summary>
        /// Installed as the HostMonitor SampleCounter. collectorId is ignored and the result is the
        /// host's slot in the trace store.
        /// </summary>
        private int GetSampleCount(IHost host, string collectorId)
        {
            return this.AddHost(host);
        }
        /// <summary>
        /// The store always refreshes its matching items. Only when the host monitor is empty:
        /// state OH is changed to Og and the method returns, and the default state leads to
        /// CP.A(true).
        /// </summary>
        private void OnCollectorChanged(ConnectionSettings settings)
        {
            this.TraceStore().RefreshMatchingItems();
            if (!this.Hosts().HasHosts())
            {
                if (this.CP.a() == StateCodes.ControllerState.OH)
                {
                    this.CP.a(StateCodes.ControllerState.Og);
                    return;
                }
                if (this.CP.a() == default(StateCodes.ControllerState))
                {
                    this.CP.A(true);
                }
            }
        }
        /// <summary>
        /// Samples are reset from CP.F() when the state is OG or OH, or when it is the default or
        /// Og and either CP.D() is false or the collector isn't running. For example, in state Og
        /// while CP.D() is true and the collector is running, nothing is reset.
        /// </summary>
        private void OnRangeChanged()
        {
            if (this.CP.a() == StateCodes.ControllerState.OG
                || this.CP.a() == StateCodes.ControllerState.OH
                || ((this.CP.a() == default(StateCodes.ControllerState) || this.CP.a() == StateCodes.ControllerState.Og)
                    && (!this.CP.D() || !this.IsRunning())))
            {
                this.TraceStore().ResetSamples(this.CP.F());
            }
        }
        /// <summary>
        /// The store's labels are updated before subscribers are awaited. The target host object
        /// itself is updated, and hostUpdated raised, only when the resolved id is the target
        /// host's id.
        /// </summary>
        protected async virtual Task OnHostNameResolvedAsync(IHostNameResolutionArgs args)
        {
            this.TraceStore().UpdateHostLabel(args.HostID, args.AliasName, args.HostName);
            if (this.hostNameChanged != null)
            {
                await this.hostNameChanged(args);
            }
            if (args.HostID == this.Host()?.HostID)
            {
                this.Host().AliasName = args.AliasName;
                this.Host().HostName = args.HostName;
                this.hostUpdated?.Invoke(this.Host());
            }
        }
        /// <summary>
        /// Subscribers are awaited first, then the host monitor gets the event. When the event is
        /// newer than CP.C(), a call that sets CP to the event date is handed to Options() with a
        /// 500 ms span. Cancellation and timeout from that call are ignored, so the sample is still
        /// stored whenever CP.A() is true.
        /// </summary>
        protected virtual async Task OnTraceEventAsync(ITraceEventArgs args)
        {
            if (this.traceHopEvent != null)
            {
                await this.traceHopEvent(args);
            }
            this.Hosts().HandleTrace(args, this.IsActive());
            if (this.CP.C() < args.TraceDate)
            {
                try
                {
                    this.Options().Invoke(delegate
                    {
                        this.CP.A(args.TraceDate);
                    }, TimeSpan.FromMilliseconds(500.0));
                }
                catch (OperationCanceledException)
                {
                }
                catch (TimeoutException)
                {
                }
            }
            if (this.CP.A())
            {
                this.TraceStore().StoreSample(args.HostID, args.TraceDate, args.RouteHosts);
            }
        }
        public int AddHost(IHost host)
        {
            return this.TraceStore().GetHostSlot(host);
        }
        /// <summary>
        /// False when no target host is known; otherwise it compares host ids, not object
        /// references.
        /// </summary>
        public bool IsSameHost(IHost host)
        {
            return this.Host() != null && this.Host().HostID == host.HostID;
        }
        /// <summary>
        /// Unlike Host(), this reads the collector without a null check. The trace store calls it
        /// through the selector set in the constructor.
        /// </summary>
        public IHost GetTargetHost()
        {
            return this.collector.TargetHost;
        }
        private bool ContainsHost(IHost host)
        {
            return this.Hosts().ContainsHost(host);
        }
        public override bool TryFindCollector(string text, out ICollector found)
        {
            found = null;
            if (this.collector == null)
            {
                return false;
            }
            if (this.collector.TargetHost.HostName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                found = this.collector;
                return true;
            }
            if (this.collector.TargetHost.IPAddress.ToString().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                found = this.collector;
                return true;
            }
            if (this.collector.TargetHost.AliasName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                found = this.collector;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns DateTime.MinValue, the default, when no collector is attached.
        /// </summary>
        public DateTime FirstStartedAt()
        {
            if (this.collector != null)
            {
                return this.collector.FirstStartedAt;
            }
            return default(DateTime);
        }
        private async Task RunShutdownAsync()
        {
            await this.DetachCollectorAsync(false);
        }

        public sealed override HostMonitor Hosts()
        {
            return this.hosts;
        }
        protected sealed override void SetHosts(HostMonitor monitor)
        {
            this.hosts = monitor;
        }

        /// <summary>
        /// A custom column change resets the stored samples from CP.F(), in the same way as
        /// OnRangeChanged.
        /// </summary>
        private void OnCustomColumnChanged()
        {
            this.TraceStore().ResetSamples(this.CP.F());
        }
        private void OnTargetHostChanged(Seldevel.Controller.ITargetHostChangedArgs args)
        {
            this.targetHostChanged?.Invoke(args);
        }
        private void OnHostAlertChanged(IHostHasAlertChangedArgs args)
        {
            TraceStore().RefreshHostItem(args.HostID, args.HasAlert);
        }
        /// <summary>
        /// The local id is updated before subscribers run, so ConfigurationId() already returns the
        /// new value inside their handlers.
        /// </summary>
        private async Task OnConfigurationChangedAsync(Seldevel.Controller.IConfigurationChangedArgs args)
        {
            this.configurationId = args.ConfigurationID;
            if (this.configurationChanged != null)
            {
                await this.configurationChanged(args);
            }
        }
        private async Task OnTraceIntervalChangedAsync(Seldevel.Controller.ITraceIntervalChangedArgs args)
        {
            this.traceInterval = args.Interval;
            if (this.traceIntervalChanged != null)
            {
                await this.traceIntervalChanged(args);
            }
        }
        private void OnPersistenceModeChanged(Seldevel.Controller.ISessionPersistenceModeChangedEventArgs args)
        {
            this.persistenceModeChanged?.Invoke(args.NewMode);
        }
        private void OnUINotice(string notice)
        {
            this.uiNotice?.Invoke(notice);
        }

        /// <summary>
        /// A default collector status makes the session push its own configuration id and interval
        /// to the collector; otherwise they are read from the collector and applied locally. CP is
        /// set up before the attach, and the samples are reset and the store started only after it.
        /// </summary>
        public async Task InitializeCollectorAsync(Seldevel.Controller.ICollector newCollector)
        {
            if (newCollector == null)
            {
                throw new Exception(StringTable.MD());
            }

            var status = await newCollector.GetStatusAsync();
            if (status == default(Seldevel.Controller.CollectorStatus))
            {
                await newCollector.SetConfigurationAsync(this.ConfigurationId());
                await newCollector.SetTraceIntervalAsync(this.TraceInterval());
            }
            else
            {
                // With no collector attached yet, ApplyConfigurationAsync and
                // SetTraceIntervalAsync only update the local fields; AttachCollectorAsync reads
                // the same values again.
                string configuration_id = await newCollector.GetConfigurationIDAsync();
                await this.ApplyConfigurationAsync(configuration_id);
                TimeSpan interval = await newCollector.GetTraceIntervalAsync();
                await this.SetTraceIntervalAsync(interval);
            }

            CP.A(true);
            CP.a(StateCodes.ControllerState.Of);

            await AttachCollectorAsync(newCollector, true);

            TraceStore().ResetSamples(CP.F());
            TraceStore().Start();
        }
        /// <summary>
        /// Events for other collector ids are dropped. The host trackers are flushed when the
        /// collector becomes Paused or Running, before subscribers are awaited.
        /// </summary>
        private async Task OnStatusChangedAsync(Seldevel.Controller.ICollectorStatusEventArgs args)
        {
            if ((args.CollectorID == CollectorId()))
            {
                if (args.NewStatus == Seldevel.Controller.CollectorStatus.Paused ||
                    args.NewStatus == Seldevel.Controller.CollectorStatus.Running)
                {
                    FlushHosts();
                }

                if (this.statusChanged != null)
                {
                    await this.statusChanged(args);
                }
            }
        }
        /// <summary>
        /// CT creates the trace and returns an id string that is used to fetch the collector. If no
        /// collector comes back, nothing is attached and no error is raised.
        /// </summary>
        public async Task CreateTraceAsync(string traceName, IPAddress hostAddress, string location, string alias, TimeSpan interval, bool enabled)
        {
            string newHixVersion = await this.CT.CreateNewTraceAsync(traceName, hostAddress, location, alias, interval, default(string), enabled);
            var newCollector = await this.CT.GetCollectorByIDAsync(newHixVersion);
            if (newCollector != null)
            {
                await AttachCollectorAsync(newCollector, true);
            }
        }

        /// <summary>
        /// Save the session trace history to a stream.
        /// </summary>
        /// <param name="stream">Destination for session trace history</param>
        /// <param name="limit">Maximum amount of history to export, -1 for no limit</param>
        /// <param name="from">Start time</param>
        /// <param name="to">Stop time</param>
        public async Task SaveTraceAsync(Stream stream, int limit = -1, System.DateTime from = default(DateTime), System.DateTime to = default(DateTime))
        {
            byte[] byte_data;
            // Both dates default means the range is taken from CP.g() to CP.F(). The result is
            // then clamped to at most CP.C() and at least CP.c(). For example, an end of 12:00
            // with CP.C() at 11:00 is saved as 11:00. If only one date is given, the other stays
            // DateTime.MinValue before the clamps run.
            var start_time = from;
            var end_time = to;
            if (from == default(System.DateTime) && to == default(System.DateTime))
            {
                start_time = this.CP.g();
                end_time = this.CP.F();
            }
            if (end_time > this.CP.C()) end_time = this.CP.C();
            if (start_time < this.CP.c()) start_time = this.CP.c();

            byte_data = await this.CT.SavePP2Async(
                            this.CollectorId(),
                            start_time,
                            end_time,
                            limit,
                            this.LicenseService.GetCurrent().EffectiveMode
                        );

            await stream.WriteAsync(byte_data, 0, byte_data.Length);
        }

        /// <summary>
        /// Signature of the activeChanged event, which SetActive raises with the new state.
        /// </summary>
        public delegate void ActiveChangedHandler(bool isActive);
    }
}
