using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using App.Networking;
using CacheEntries;
using Events;
using Events2;
using Remoting;
using Utils;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace Collector
{
    /// <summary>
    /// The state of a collector: who it is (collector, session, sentinel ids, the target as typed),
    /// its status and modes, the trace engine it drives (an <see cref="Events.TraceSession"/> on the
    /// shared scheduler), its in-memory data (profiler, hosts, routes) and its store, and the
    /// delegates behind its events.
    /// </summary>
    public partial class CollectorService : RemotableService, ICollector
    {
        /// <summary>Hours of recent samples kept loaded in memory from the newest sample back.</summary>
        private const double aeP = 24.0;

        /// <summary>Scale of a requested bucket size against the stored aggregation step.</summary>
        private const double ticksScale = 1.0;

        #region Identity and status

        private readonly CollectorMode mode;
        private string collectorId;
        private string sessionId;
        private string sentinelId;
        private long hubSentinelId;
        private string originalTarget;
        private readonly long dbId;
        private DateTime startedAt;
        private DateTime lastSeenTime;
        private bool fullRoute = true;
        private bool requiresReset;
        private CollectorStatus status = CollectorStatus.Created;
        private string configurationId;
        private string configurationName;

        #endregion

        #region Engine and data

        private TimeSpan interval;
        private CollectorSettings settings;
        private MessageTypes transferQueue;
        private readonly Profiler profiler;
        private readonly Hosts hosts;
        private readonly DnsResolver resolver;
        private TraceSession snapshot;
        private ICollectorOptions persistenceSession;
        private DataValidator statusSource;
        private readonly SemaphoreSlim statusGate = new SemaphoreSlim(1, 1);
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private CancellationTokenSource outboxCancellation;
        private readonly Dictionary<int, bool> flags = new Dictionary<int, bool>();
        private readonly Dictionary<int, HostCollector> entries = new Dictionary<int, HostCollector>();
        private readonly Dictionary<int, Dictionary<string, string>> customValues = new Dictionary<int, Dictionary<string, string>>();

        /// <summary>The ranges of time whose samples are loaded in memory.</summary>
        public List<DateRange> Records { get; } = new List<DateRange>();

        /// <summary>The routes met lately (the trace engine matches new replies against them).</summary>
        public List<RouteEntry> PendingItems { get; } = new List<RouteEntry>();

        /// <summary>Messages to the hub for a Magneto collector (start, pause, close).</summary>
        private ITargetBlock<object> outbox;

        /// <summary>Signals a sentinel collector's changed data to the hub sync.</summary>
        public BufferBlock<bool> StatusBroadcast { get; } = new BufferBlock<bool>();

        /// <summary>Requests aggregation of the collector's stored samples.</summary>
        private readonly CollectorSyncRequests configSource;

        #endregion

        #region Event delegates

        private Func<CollectorService, Hosts, Task> hostResolver;
        private NextTraceStartedHandler readyChanged;
        private Events.ErrorHandler faultOccurred;
        private Action<Exception> exceptionOccurred;
        private ConfigurationChangedHandler syncHandler;
        private TraceIntervalChangedHandler retryHandler;
        private AlertHandler alertChanged;
        private Action<string> logHandler;
        private HostAlertChangedHandler hostAlertChanged;
        private Func<Seldevel.Controller.CollectorStatusEventArgs, CollectorService, Task> statusUpdated;
        private StatusChangedHandler completed;
        private CommentsChangedHandler connected;
        private Events2.HostChangedHandler hostChanged;
        private DynamicDnsModeHandler faulted;
        private TargetHostChangedHandler disconnected;
        private CustomColumnChangedHandler customColumnChanged;
        private HostNameChangedHandler hostNameChanged;
        private TraceHopHandler traceHop;
        private TraceCompleteHandler traceComplete;
        private Func<CollectorService, bool, Task> activeChanged;

        #endregion

        /// <summary>
        /// A collector of the given mode for a session. Its id is the session id for local traces
        /// (the id the scheduler and the clients know it by); replies of its probes come back through
        /// <paramref name="transferQueue"/>.
        /// </summary>
        public CollectorService(IServerTransport transport, CollectorMode mode, string sessionId, long sentinelId, string sessionKey,
            string sentinelUniqueId, long dbId, MessageTypes transferQueue, ServerConfiguration configuration)
            : base(transport, null, false)
        {
            this.mode = mode;
            this.sessionId = sessionId;
            this.hubSentinelId = sentinelId;
            this.originalTarget = sessionKey;
            this.sentinelId = sentinelUniqueId;
            this.dbId = dbId;
            this.transferQueue = transferQueue;
            this.settings = configuration?.Engine ?? new CollectorSettings();
            this.configurationId = configuration?.ID;
            this.configurationName = configuration?.Name;
            this.interval = this.settings.TraceInterval > TimeSpan.Zero ? this.settings.TraceInterval : TimeSpan.FromSeconds(2.5);
            this.collectorId = sessionId ?? base.ContractID;
            base.ContractID = this.collectorId;
            this.configSource = new CollectorSyncRequests(this);

            this.resolver = Apple.Interop.AsyncDnsResolver.GetDefault();
            this.profiler = new Profiler(this);
            this.hosts = new Hosts(this.resolver);
            this.hosts.HostNameChangedAsync += ResolveHostNameAsync;
            this.hosts.HostCreatedAsync += ProcessEventAsync;
            this.hosts.HostUpdatedAsync += OnSourceUpdated;

            if (mode != CollectorMode.Magneto)
            {
                var session = new TraceSession(this.profiler, this.hosts, this.PendingItems, this.transferQueue, this.collectorId, this.resolver,
                    () => this.interval, () => this.status, () => this.settings, () => !this.fullRoute, this.cancellation.Token);
                session.AddResultReady(new ResultHandler<Sample>(ProcessSampleAsync));
                session.PacketSender += ProcessPacketAsync;
                session.AddHopCompleted(new CollectorHandler(HandleTraceEventAsync));
                session.AddErrorRaised(RaiseFault);
                SetLastSnapshot(session);
                this.transferQueue?.Register(this.collectorId, p => { _ = session.ProcessReplyAsync(p); });
            }
        }

        #region Identity (ICollector and the short names the code uses)

        public CollectorMode Mode => this.mode;

        public string CollectorID { get => this.collectorId; set => this.collectorId = value; }
        public string UserName() => this.collectorId;

        public string SessionID { get => this.sessionId; set => this.sessionId = value; }
        public string HostName() => this.sessionId;

        public string SentinelID { get => this.sentinelId; set => this.sentinelId = value; }
        public string Label() => this.sentinelId;

        public long HubSentinelID { get => this.hubSentinelId; set => this.hubSentinelId = value; }
        public long Sequence() => this.hubSentinelId;

        public string OriginalTarget { get => this.originalTarget; set => this.originalTarget = value; }
        public string GetSessionKey() => this.originalTarget;

        public DateTime FirstStartedAt { get => this.startedAt; set => this.startedAt = value; }
        public DateTime StartedAt() => this.startedAt;
        public void SetStartedAt(DateTime value) => this.startedAt = value;

        public DateTime LastSeenTime() => this.lastSeenTime;
        public void SetLastSeenTime(DateTime value) => this.lastSeenTime = value;

        /// <summary>Traces the full route (else the final hop only).</summary>
        public bool IsTracingFullRoute { get => this.fullRoute; set => this.fullRoute = value; }
        public bool IsPaused() => this.fullRoute;
        public void SetPaused(bool value) => this.fullRoute = value;

        /// <summary>The session must be re-imported before it can trace again.</summary>
        public bool RequiresResetToStart { get => this.requiresReset; set => this.requiresReset = value; }
        public bool IsReady() => this.requiresReset;

        public CollectorStatus Status() => this.status;
        public void SetStatus(CollectorStatus value) => this.status = value;
        public CollectorStatus GetStatus() => this.status;
        public Task<CollectorStatus> GetStatusAsync() => Task.FromResult(this.status);

        public bool IsRunning() => this.status == CollectorStatus.Running;

        /// <summary>Whether the collector can trace again (it does not await a re-import); a client proxy keeps it.</summary>
        public bool CanStart() => !this.IsReady();

        /// <summary>The target has a DNS name that can be resolved again (not an address).</summary>
        public bool CanResolveTarget() => !string.IsNullOrEmpty(Events.HostInfo.A(this.GetSessionKey(), false).b());
        private bool S() => this.CanResolveTarget();

        public Profiler Profile() => this.profiler;
        public Hosts HostSet() => this.hosts;
        public HostEntry PrimaryHost() => this.hosts.TargetHost;
        public ICollectorOptions Session() => this.persistenceSession ?? throw new SessionHasNotBeenPersistedException(this.sessionId);
        public DataValidator StatusSource() => this.statusSource;
        public void ReplaceStatusSource(DataValidator source) => this.statusSource = source;
        public CollectorSettings Configuration() => this.settings;
        public string ConfigurationId() => this.configurationId;

        /// <summary>The DNS resolver of hop and target names.</summary>
        public Apple.Interop.AsyncDnsResolver GetEngineState() => this.resolver as Apple.Interop.AsyncDnsResolver;

        public TraceSession LastSnapshot() => this.snapshot;
        public void SetLastSnapshot(TraceSession value) => this.snapshot = value;

        /// <summary>The session id as the hub's messages carry it.</summary>
        public byte[] GetSessionBytes() => Encoding.UTF8.GetBytes(this.sessionId ?? string.Empty);

        /// <summary>The name under which a Magneto collector's session is kept when it closes.</summary>
        private string Token() => this.sessionId;

        public void SetTraceWindow(TimeSpan value) => this.TraceWindow = value;

        /// <summary>Hands the hub connection's outgoing queue to a Magneto collector.</summary>
        public void SetOutbox(ITargetBlock<object> value) => this.outbox = value;

        #endregion
    }
}
