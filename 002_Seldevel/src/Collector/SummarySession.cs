/*
 * Keeps a lock-guarded list of summary items, each pairing a collector ID (stored as the host
 * name) with a host ID (stored as the port), and relays events from those collectors and their
 * per-host event sources to this session's subscribers. CreateAsync is the only way to build an
 * instance. When sharedController is true it seeds items from every running collector's target
 * host and listens to the owner's collection status event. Adds and removes announce HostAdded or
 * HostRemoved through SendSummaryChanged, which awaits subscribers one at a time. Dispose detaches
 * every handler that was attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;
using Remoting;
using Events;
using Events2;
using CacheEntries;
using App.Strings;
namespace Collector
{

    [ConstructClass(ConstructType.Singleton)]
    public partial class SummarySession : RemotableService, ISummary
    {
        

        #region ISummary

        /// <summary>
        /// Assigned only in CreateAsync and used to look collectors up by ID; Dispose dereferences
        /// it unconditionally.
        /// </summary>
        private IPingServer _Owner;
        private bool _IsActive;
        private string _ConfigurationId;
        private string _SessionId;
        private string _Name;
        private int _PollInterval;
        /// <summary>
        /// Backing delegates for the public events below; each is raised only through a null check,
        /// so an event with no subscribers is silently skipped.
        /// </summary>
        private event HostAddedHandler _SummaryChanged;
        private event TraceEventHandler _TraceEvent;
        private event ConfigurationChangedHandler _ConfigurationChanged;
        private event TargetHostChangedHandler _TargetHostChanged;
        private event HostNameChangedHandler _HostNameResolution;
        private event TraceIntervalChangedHandler _TraceIntervalChanged;
        private event ErrorRaisedHandler _SessionStatusChanged;
        private event CompletionHandler _ConfigIdChanged;
        /// <summary>
        /// The list itself is the lock object for every read and write; two items count as the same
        /// entry when both host name and port match.
        /// </summary>
        private List<SummaryItem> _Items = new List<SummaryItem>();

        public List<ISummaryItem> Items
        {
            get
            {
                // Returns a snapshot copied under the lock, so callers can enumerate it while
                // hosts are added or removed, and edits to the returned list never reach the
                // session.
                lock (_Items)
                    return _Items.Cast<ISummaryItem>().ToList();
            }
            set { throw new InvalidOperationException(); }
        }

        public bool IsActive { get => _IsActive; set => _IsActive = value; }
        public string SessionId { get => _SessionId; set => _SessionId = value; }
        public string ConfigurationId { get => _ConfigurationId; set => _ConfigurationId = value; }
        public int PollInterval { get => _PollInterval; set => _PollInterval = value; }
        public string Name
        {
            get => _Name;
            [Obsolete("Use SetNameAsync to change name")]
            set => _Name = value;
        }

        /// <summary>
        /// Does nothing when the name is unchanged; otherwise stores it and raises ConfigIdChanged
        /// with the session ID and the new name, awaiting the subscribers.
        /// </summary>
        public async Task SetNameAsync(string value)
        {
            if (_Name == value) return;
            _Name = value;
            if (_ConfigIdChanged != null)
                await _ConfigIdChanged(SessionId, _Name);
        }

        /// <summary>
        /// Assigns ConfigurationId on a thread-pool thread; ConfigureAwait(false) lets the caller's
        /// continuation resume without returning to its synchronization context.
        /// </summary>
        public async Task SetConfigIDAsync(string value)
        {
            await Task.Run(()=>
            ConfigurationId = value).ConfigureAwait(false);
        }


        public event HostAddedHandler SummaryChanged
        {
            add => _SummaryChanged += value;
            remove => _SummaryChanged -= value;
        }

        public event TraceEventHandler TraceEvent
        {
            add => _TraceEvent += value;
            remove => _TraceEvent -= value;
        }

        public event ConfigurationChangedHandler ConfigurationChanged
        {
            add => _ConfigurationChanged += value;
            remove => _ConfigurationChanged -= value;
        }

        public event TraceIntervalChangedHandler TraceIntervalChanged
        {
            add => _TraceIntervalChanged += value;
            remove => _TraceIntervalChanged -= value;
        }

        public event TargetHostChangedHandler TargetHostChanged
        {
            add => _TargetHostChanged += value;
            remove => _TargetHostChanged -= value;
        }
        public event HostNameChangedHandler HostNameResolution
        {
            add => _HostNameResolution += value;
            remove => _HostNameResolution -= value;
        }
        public event ErrorRaisedHandler SessionStatusChanged
        {
            add => _SessionStatusChanged += value;
            remove => _SessionStatusChanged -= value;
        }
        public event CompletionHandler ConfigIdChanged
        {
            add => _ConfigIdChanged += value;
            remove => _ConfigIdChanged -= value;
        }

        /// <summary>
        /// Explicit interface implementation that forwards ContractID straight to the base
        /// service's property.
        /// </summary>
        string ISummary.ContractID
        {
            get => base.ContractID;
            set => base.ContractID = value;
        }

        /// <summary>
        /// Private so that instances come only from CreateAsync, which fills in the owner and
        /// session fields the constructor leaves unset.
        /// </summary>
        private SummarySession(IServerTransport serverTransport):
            base(serverTransport, StringTable.GetString1021(), false)
        {
        }

        /// <summary>
        /// Linear scan under the lock matching collectorId against the stored host name and hostId
        /// against the stored port; returns null when nothing matches.
        /// </summary>
        public SummaryItem FindHost(string collectorId, int hostId)
        {
            lock (_Items)
            {
                foreach (var summaryItem in _Items)
                {
                    if (summaryItem.GetHostName() == collectorId && summaryItem.GetPort() == hostId)
                        return summaryItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Fields are set before any collector is added, so the items and the events they raise
        /// already carry this session's ID and the owner's default configuration.
        /// </summary>
        public static async Task<SummarySession> CreateAsync(IPingServer owner, bool sharedController, IServerTransport serverTransport, string name, string sessionId)
        {
            SummarySession controller = new SummarySession(serverTransport);
            controller._Owner = owner;
            controller.IsActive = sharedController;
            controller._Name = name;
            controller.SessionId = sessionId;
            controller.ConfigurationId = owner.GetDefaultConfigID();

            // Seeding uses the synchronous AddCollector, so no HostAdded notifications are sent
            // for the collectors that are already running; each collector is awaited in turn.
            if (sharedController)
            {
                var runningCollectorsIDs = owner.GetRunningCollectorsIDs();
                foreach (var item in runningCollectorsIDs)
                {
                    var runningCollector = await owner.GetCollectorByIDAsync(item);
                    controller.AddCollector(runningCollector, runningCollector.TargetHost, 0);
                }

                // Subscribed only for shared sessions; removing it in Dispose is harmless when it
                // was never added, because C# event removal of an absent handler does nothing.
                owner.CollectionStatusEventAsync += controller.CollectionStatusEvent;
            }

            return controller;
        }

        public async Task AddHostAsync(string collectorId, int hostId)
        {
            // An unknown collector or a host ID the collector does not have leaves the session
            // unchanged without an error.
            try
            {
                var collector = await _Owner.GetCollectorByIDAsync(collectorId);
                var host = collector?.GetHost(hostId);
                if (host != null)
                    await AddCollectorAsync(collector, host, 0);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the message, falling
                // back to a string-table text when the message is null.
                throw new Exception(ex.Message ?? StringTable.GetString10());
            }
        }

        /// <summary>
        /// register a collector in the control to monitor its summary changes
        /// </summary>
        /// <param name="collector">The collector to monitor</param>
        /// <param name="host">Host to monitor in the collector</param>
        /// <remarks>If the host already exist, collector will be ignored</remarks>
        public void AddCollector(ICollector collector, IHost host, int sessionTimeoutID = 0)
        {
            if (collector == null || host == null)
                return;
            SummaryItem summaryItem;
            // The duplicate check and the insert happen under one lock, so two concurrent calls
            // for the same collector and host pair add only one item.
            lock (this._Items)
            {
                var existingSummaryItem = _Items.FirstOrDefault(x =>
                    x.GetHostName() == collector.CollectorID && x.GetPort() == host.HostID);
                if (existingSummaryItem != null)
                    return;
                summaryItem = new SummaryItem();
                this._Items.Add(summaryItem);
            }

            summaryItem.SetEvents(collector.GetHostEvents(host.HostID));
            summaryItem.SetCollector(collector);
            summaryItem.SetHostName(collector.CollectorID);
            summaryItem.SetPort(host.HostID);
            summaryItem.SetTimeout(sessionTimeoutID);

            // Collector-level handlers are attached once per added item, so a collector tracked
            // for two hosts has each of these handlers attached twice and forwards each event
            // twice.
            collector.StatusChangedAsync += CollectionStatusEvent;
            collector.TargetHostChanged += OnTargetHostChanged;
            collector.ConfigurationChangedAsync += OnConfigurationChangedAsync;
            collector.TraceIntervalChangedAsync += OnTraceIntervalChangedAsync;
            summaryItem.Events.HostNameChangedAsync += OnHostNameChangedAsync;
            summaryItem.Events.TraceHopAsync += OnTraceHopAsync;
        }

        /// <summary>
        /// HostAdded is sent after the call to AddCollector, including when AddCollector returned
        /// early because the pair was already present.
        /// </summary>
        public async Task AddCollectorAsync(ICollector collector, IHost host, int sessionTimeoutID = 0)
        {
            AddCollector(collector, host, sessionTimeoutID);
            // The note carries the session ID, the title the collector ID and the version the host
            // ID, the same mapping the other SendSummaryChanged overload uses.
            var changeArgs = new SummaryChangedArgs();
            changeArgs.SetNote(SessionId);
            changeArgs.SetChangeType(SummaryChangeType.HostAdded);
            changeArgs.SetTitle(collector.CollectorID);
            changeArgs.SetVersion(host.HostID);
            await SendSummaryChanged(changeArgs);
        }

        private async Task OnConfigurationChangedAsync(IConfigurationChangedArgs args)
        {
            if (_ConfigurationChanged != null) await _ConfigurationChanged(args);
        }

        private async Task OnTraceIntervalChangedAsync(ITraceIntervalChangedArgs args)
        {
            if (_TraceIntervalChanged != null) await _TraceIntervalChanged(args);
        }


        /// <summary>
        /// Takes a copy of the items and clears the list under the lock, then detaches the handlers
        /// outside it so that no handler code runs while the lock is held.
        /// </summary>
        public override void Dispose()
        {
            _Owner.CollectionStatusEventAsync -= CollectionStatusEvent;
            IEnumerable<SummaryItem> items;
            lock (this._Items)
            {
                items = this._Items.ToList();
                this._Items.Clear();
            }

            foreach (var summaryItem in items)
            {
                // Null checks guard items whose setters never completed, so that detaching
                // handlers does not throw.
                if (summaryItem != null)
                {
                    if (summaryItem.Collector != null)
                    {
                        summaryItem.Collector.StatusChangedAsync -= CollectionStatusEvent;
                        summaryItem.Collector.TargetHostChanged -= OnTargetHostChanged;
                        summaryItem.Collector.ConfigurationChangedAsync -= OnConfigurationChangedAsync;
                        summaryItem.Collector.TraceIntervalChangedAsync -= OnTraceIntervalChangedAsync;
                    }

                    if (summaryItem.Events != null)
                    {
                        summaryItem.Events.HostNameChangedAsync -= OnHostNameChangedAsync;
                        summaryItem.Events.TraceHopAsync -= OnTraceHopAsync;
                    }
                }
            }
            base.Dispose();
        }



        public void SetConfigID(string serialized)
        {
            ConfigurationId = serialized;
        }



        private async Task OnTraceHopAsync(ITraceEventArgs args)
        {
            if (_TraceEvent != null) await _TraceEvent(SessionId, args);
        }

        private async Task OnHostNameChangedAsync(IHostNameResolutionArgs args)
        {
            if (_HostNameResolution != null) await _HostNameResolution(args);
        }

        /// <summary>
        /// Each branch copies the matching items under the lock and awaits outside it, because
        /// await is not allowed inside a lock and RemoveHostAsync takes the same lock. Matching is
        /// by collector ID only, so every host of that collector is affected.
        /// </summary>
        private async Task CollectionStatusEvent(ICollectorStatusEventArgs args)
        {
            if (args.Action == CollectorAction.Closed)
            {
                List<SummaryItem> closedItems;
                lock (_Items)
                    closedItems = _Items.Where(x => x.GetHostName() == args.CollectorID).ToList();
                foreach (var summaryItem in closedItems)
                {
                    await RemoveHostAsync((ISummaryItem)summaryItem);
                }
            }
            else if (args.Action == CollectorAction.Paused)
            {
                List<SummaryItem> pausedItems;
                lock (_Items)
                    pausedItems = _Items.Where(x => x.GetHostName() == args.CollectorID).ToList();
                foreach (var summaryItem in pausedItems)
                {
                    await SendSummaryChanged(SummaryChangeType.CollectorPaused, (ISummaryItem)summaryItem);
                }

                if (_SessionStatusChanged != null)
                    await _SessionStatusChanged(args);
            }
            else if (args.Action == CollectorAction.Started)
            {
                // A shared session picks up a newly started collector's target host here, which
                // sends HostAdded before the CollectorStarted notices below.
                if (IsActive)
                {
                    var collector = await _Owner.GetCollectorByIDAsync(args.CollectorID);
                    if (collector != null)
                    {
                        await AddCollectorAsync(collector, collector.TargetHost, 0);
                    }
                }

                List<SummaryItem> startedItems;
                lock (_Items)
                    startedItems = _Items.Where(x => x.GetHostName() == args.CollectorID).ToList();
                foreach (var summaryItem in startedItems)
                {
                    await SendSummaryChanged(SummaryChangeType.CollectorStarted, (ISummaryItem)summaryItem);
                }

                if (_SessionStatusChanged != null)
                    await _SessionStatusChanged(args);
            }
        }

        private void OnTargetHostChanged(ITargetHostChangedArgs args)
        {
            // Target host changes arrive synchronously and are forwarded synchronously, unlike the
            // other relays.
            _TargetHostChanged?.Invoke(args);
        }

       

        private async Task SendSummaryChanged(SummaryChangeType changeType, ISummaryItem summaryItem)
        {
            var changeArgs = new SummaryChangedArgs();
            changeArgs.SetChangeType(changeType);
            changeArgs.SetTitle(summaryItem.CollectorID);
            changeArgs.SetVersion(summaryItem.HostID);
            changeArgs.SetNote(SessionId);
            await SendSummaryChanged(changeArgs);
        }

        /// <summary>
        /// Awaits each subscriber in turn in subscription order. A handler that yields no task is
        /// skipped, and an exception from one handler stops the handlers after it.
        /// </summary>
        private async Task SendSummaryChanged(SummaryChangedArgs changeArgs)
        {
            if (_SummaryChanged != null)
                foreach (var handler in _SummaryChanged.GetInvocationList())
                {
                    var task = (handler as HostAddedHandler)?.Invoke(changeArgs);
                    if (task != null)
                        await task;
                }
        }

        /// <summary>
        /// Resolves the session ID to a collector through the owner, then removes every item of
        /// that collector one by one, each removal sending its own HostRemoved.
        /// </summary>
        public async Task RemoveAllHostsFromSessionAsync(string sessionID)
        {
            string collectorID = await _Owner.GetCollectorIDBySessionIDAsync(sessionID);
            var collector = await _Owner.GetCollectorByIDAsync(collectorID);
            if (collector!=null)
            {
                List<SummaryItem> hosts;
                // Copies the matching items under the lock so that each awaited removal can take
                // the lock again without a conflict.
                lock (_Items)
                    hosts = _Items.Where(l => l.GetHostName() == collector.CollectorID).ToList();
                foreach (var host in hosts)
                {
                    await RemoveHostAsync((ISummaryItem)host);
                }
            }
        }

        public async Task RemoveHostAsync(string collectorId, int hostId)
        {
            SummaryItem item;
            lock (_Items)
            {
                item = _Items.FirstOrDefault(x => x.GetHostName() == collectorId && x.GetPort() == hostId);
            }
            if (item != null)
                await RemoveHostAsync((ISummaryItem)item);
        }

        private async Task RemoveHostAsync(ISummaryItem summaryItem)
        {
            lock (_Items)
            {
                // Removes every item matching the pair, not only the instance passed in.
                this._Items.RemoveAll(x => x.GetHostName() == summaryItem.CollectorID && x.GetPort() == summaryItem.HostID);
            }

            // The host's event source is fetched again from the owner to detach the per-host
            // handlers. The collector-level handlers attached in AddCollector stay attached until
            // Dispose.
            var collector = await _Owner.GetCollectorByIDAsync(summaryItem.CollectorID);
            var host = collector?.GetHostEvents(summaryItem.HostID);

            if (host != null)
            {
                host.HostNameChangedAsync -= OnHostNameChangedAsync;
                host.TraceHopAsync -= OnTraceHopAsync;
            }

           // HostRemoved is announced even when no matching item was in the list.
           await  SendSummaryChanged(SummaryChangeType.HostRemoved, summaryItem);
        }

        /// <summary>
        /// Returns true when any item's collector, viewed as a CollectorService, reports IsActive;
        /// an empty list yields false.
        /// </summary>
        public bool AnyRequireEntireDataAggregation()
        {
            lock (_Items)
                return _Items.Any(x => (x.Collector as CollectorService).IsActive);
        }

        #endregion
    }
}
