/*
 * Tracks latency history for one host of a collector and turns it into graph points, an axis scale
 * and hover text for a time window. The window ends at DisplayTime, spans HistoryStoredSpan and is
 * cut into GraphNumBuckets divisions; changing these raises RangeChanged, which Initialize wires
 * to release syncSignal so the loop started by EnsureMonitoring calls RefreshAsync. RefreshAsync
 * compares a BucketState snapshot with the last one and calls LoadBucketsAsync, which fetches
 * buckets from the Collector and merges them into the shared history under historyLock.
 * BuildGraphPoints reads that history under the same lock and adjusts SampleRate, which
 * BuildAxisScale then reads through ResolveSampleRate. Initialize has to run before the window,
 * host and collector members are used, and Dispose unsubscribes and ends the monitor loop.
 */
namespace App.Common
{
    using App.Strings;
    using CacheEntries;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Utils;
    using Seldevel.Controller;
    using Seldevel.Licensing;
    using Seldevel.Model;
    using Seldevel.Settings;

    public partial class HostLatencyTracker : IDisposable
    {

        public delegate void ActiveChangedHandler(bool p0);

        public delegate void HostIdHandler(int p0);

        public delegate void SampleRateHandler(float p0);

        public delegate void NowChangedHandler(DateTime p0);

        /// <summary>
        /// Signature of the optional override that ResolveSampleRate consults before falling back
        /// to SampleRate.
        /// </summary>
        public delegate float ValueProvider(HostLatencyTracker p0);

        public delegate void RangeChangedHandler(HostLatencyTracker p0, DateTime p1, TimeSpan p2);

        public delegate void DeadlineChangedHandler(DateTime p0);

        public delegate void HostChangedHandler(int p0, IHost p1);

        /// <summary>
        /// When set, ResolveSampleRate returns this delegate's result instead of SampleRate, so
        /// BuildAxisScale scales to it.
        /// </summary>
        public ValueProvider valueProvider;

        public event Events.ErrorHandler Error;

        public event ActiveChangedHandler ActiveChanged;

        public event Action Refreshed;

        public event HostIdHandler BucketsLoaded;

        public event RangeChangedHandler RangeChanged;

        public event SampleRateHandler SampleRateChanged;

        public event DeadlineChangedHandler DeadlineChanged;

        public event NowChangedHandler NowChanged;

        /// <summary>
        /// Raised together with HostChanged from the DownstreamResyncRequestLength setter, carrying
        /// the new value cast to ushort.
        /// </summary>
        public event EventHandler<ushort> IndexChanged;

        public event Action Stopped;

        public event HostChangedHandler HostChanged;

        public event Action<HostLatencyTracker> Opened;

        public event Action<HostLatencyTracker> ReadyForNewQueryChanged;

        public HostBinding Binding { get; private set; }

        public DelayedActionHandler DelayedAction { get; set; }

        /// <summary>
        /// The collector is held through a weak reference, so the getter returns null both before
        /// one is set and after it has been collected.
        /// </summary>
        public ICollector Collector
        {
            get
            {
                ICollector collector;
                if (collectorReference != null && collectorReference.TryGetTarget(out collector))
                {
                    return collector;
                }
                return null;
            }
            set
            {
                collectorReference = new WeakReference<ICollector>(value);
                // A new collector may hold different comments, so the cached list is marked stale
                // and the next comment lookup starts a refetch.
                commentsNeedRefetched = true;
            }
        }
        private WeakReference<ICollector> collectorReference;

        public HostOptions GraphSettings { get; private set; }

        public IHost Host { get; private set; }

        public string ID { get; private set; }

        public LicenseStatusMode LicenseStatus { get; private set; }

        public bool IsCollectorRunning => this.Collector.GetStatus() == CollectorStatus.Running;

        /// <summary>
        /// Prefers the host's PreferredName unless HostName equals a fixed string-table value;
        /// otherwise a missing host or an address that AddressClassifier.IsPrivate accepts yields a
        /// fixed string, and any other address is described by AddressClassifier.Describe.
        /// </summary>
        public string GetDisplayHostName()
        {
            if (this.Host != null && this.Host.PreferredName != null && this.Host.HostName != StringTable.GetString114())
            {
                return this.Host.PreferredName;
            }
            if (this.Host == null || global::A.AddressClassifier.IsPrivate(this.Host.IPAddress))
            {
                return StringTable.GetString115();
            }
            return global::A.AddressClassifier.Describe(this.Host.IPAddress);
        }

        /// <summary>
        /// Both events fire only when the value actually changes. IndexChanged gets the value cast
        /// to ushort, so a value above 65535 wraps, e.g. 70000 arrives as 4464, while HostChanged
        /// gets the full int.
        /// </summary>
        public int DownstreamResyncRequestLength
        {
            get
            {
                return DU;
            }
            set
            {
                if (value != DU)
                {
                    DU = value;
                    IndexChanged?.Invoke(this, (ushort)this.DownstreamResyncRequestLength);
                    HostChanged?.Invoke(this.DownstreamResyncRequestLength, this.Host);
                }
            }
        }
        private int DU;

        public Func<bool> CanRefreshCheck { get; set; }

        public Func<bool> CanPersistCheck { get; set; }

        /// <summary>
        /// False when no CanRefreshCheck delegate has been supplied; the result is captured into
        /// BucketState and passed to the collector fetch.
        /// </summary>
        public bool CanRefresh
        {
            get
            {
                return CanRefreshCheck?.Invoke() ?? false;
            }
        }

        public bool CanPersist
        {
            get
            {
                return CanPersistCheck?.Invoke() ?? false;
            }
        }

        /// <summary>
        /// lastPreferredName starts as an empty string, so the first call raises HostChanged
        /// whenever the preferred name is anything other than empty, including null; later calls
        /// raise it only when the name changes.
        /// </summary>
        public void RefreshPreferredName()
        {
            if (Host.PreferredName != lastPreferredName)
            {
                lastPreferredName = Host.PreferredName;
                HostChanged?.Invoke(DownstreamResyncRequestLength, Host);
            }
        }
        private string lastPreferredName = string.Empty;

        /// <summary>
        /// The setter raises RangeChanged with the DisplayTime property, which falls back to the
        /// current time while no end time is set.
        /// </summary>
        public TimeSpan HistoryStoredSpan
        {
            get
            {
                return historyStoredSpan;
            }
            set
            {
                if (value != historyStoredSpan)
                {
                    historyStoredSpan = value;
                    RangeChanged?.Invoke(this, DisplayTime, HistoryStoredSpan);
                }
            }
        }
        private TimeSpan historyStoredSpan;

        /// <summary>
        /// A stored value with zero or negative ticks (the default) means no fixed end, and the
        /// getter then returns Clock.UtcNow, so the window follows the clock until a real time is
        /// assigned.
        /// </summary>
        public DateTime DisplayTime
        {
            get
            {
                if (displayTime.Ticks <= 0L)
                {
                    return Clock.UtcNow;
                }
                return displayTime;
            }
            set
            {
                if (this.displayTime != value)
                {
                    this.displayTime = value;
                    RangeChanged?.Invoke(this, this.displayTime, historyStoredSpan);
                }
            }
        }
        private DateTime displayTime;

        /// <summary>
        /// When either end of the saved range is DateTime.MinValue or MaxValue, only the span text
        /// is returned. Otherwise both ends are shown in local time; the second FormatTime argument
        /// is true for an end more than a day old, and the third is true when the range is under an
        /// hour, e.g. 10:00 to 10:45 gives true.
        /// </summary>
        public string DescribeWindow()
        {
            if (GraphSettings.StartTimeForResync == DateTime.MinValue || GraphSettings.StartTimeForResync == DateTime.MaxValue || GraphSettings.EndTimeDisplay == DateTime.MinValue || GraphSettings.EndTimeDisplay == DateTime.MaxValue)
            {
                return Seldevel.Utils.TimeSpanParser.ToDisplayString(HistoryStoredSpan);
            }
            DateTime dateTime = GraphSettings.StartTimeForResync.ToLocalTime();
            DateTime dateTime2 = GraphSettings.EndTimeDisplay.ToLocalTime();
            bool use12HourTime = dateTime2 - dateTime < TimeSpan.FromHours(1.0);
            string text = (string)HostBinding.FormatTime(dateTime, Clock.Now - dateTime > TimeSpan.FromDays(1.0), use12HourTime);
            string text2 = (string)HostBinding.FormatTime(dateTime2, Clock.Now - dateTime2 > TimeSpan.FromDays(1.0), use12HourTime);
            return Seldevel.Utils.TimeSpanParser.ToDisplayString(HistoryStoredSpan) + StringTable.GetString116() + text + StringTable.GetString61() + text2 + StringTable.GetString117();
        }

        /// <summary>
        /// Keeps the window start that exactStart implies no more than 20% of a span before
        /// windowEnd, then caps the result at Deadline unless Deadline is unset (MinValue).
        /// </summary>
        public DateTime ClampStart(DateTime exactStart)
        {
            DateTime value = exactStart - HistoryStoredSpan;
            // Example: a 60 minute span gives a 12 minute allowance; with windowEnd at 12:00 the
            // floor is 11:48, so exactStart 12:30 (start 11:30) moves to 12:48.
            long duration = (long)(HistoryStoredSpan.Ticks * 0.2f);
            DateTime dateTime = GetWindowEnd().AddTicks(-duration);
            if (value < dateTime)
            {
                exactStart = dateTime + HistoryStoredSpan;
            }
            if (exactStart > Deadline && Deadline != DateTime.MinValue)
            {
                exactStart = Deadline;
            }
            return exactStart;
        }

        /// <summary>
        /// Exact selection mode is switched to RelativeToNow and marked for persistence before the
        /// window is moved to the deadline.
        /// </summary>
        public void MarkForReload()
        {
            if (GraphSettings.GraphTimeSelectionMode == SyncMode.Exact)
            {
                GraphSettings.GraphTimeSelectionMode = SyncMode.RelativeToNow;
                GraphSettings.PersistHistoryRefreshSettings = true;
            }
            ApplyWindowUpdate();
        }

        /// <summary>
        /// The DisplayTime setter raises RangeChanged only if the time differs, but NowChanged is
        /// raised on every call.
        /// </summary>
        public void ApplyWindowUpdate()
        {
            DisplayTime = Deadline;
            NowChanged?.Invoke(DisplayTime);
        }

        /// <summary>
        /// Passes the raw fields, so a default display time is sent as is rather than replaced by
        /// the current time as the DisplayTime getter would do.
        /// </summary>
        public void RaiseRangeChanged()
        {
            RangeChanged?.Invoke(this, displayTime, historyStoredSpan);
        }

        /// <summary>
        /// The window start is the end time minus the stored span, e.g. end 11:00 and span 1 hour
        /// give 10:00.
        /// </summary>
        public DateTime GetWindowStart()
        {
            if (!(DisplayTime == DateTime.MinValue))
            {
                return DisplayTime - HistoryStoredSpan;
            }
            return DateTime.MinValue;
        }

        public DateTime GetWindowEnd()
        {
            return windowEnd;
        }

        /// <summary>
        /// Plain setter with no event; windowEnd feeds ClampStart's allowance and the BucketState
        /// snapshot.
        /// </summary>
        public void SetWindowEnd(DateTime value)
        {
            this.windowEnd = value;
        }
        private DateTime windowEnd;

        /// <summary>
        /// DeadlineChanged fires only on a real change; Initialize writes the field directly, so
        /// the starting deadline raises no event.
        /// </summary>
        public DateTime Deadline
        {
            get
            {
                return deadline;
            }
            set
            {
                if (deadline != value)
                {
                    deadline = value;
                    DeadlineChanged?.Invoke(value);
                }
            }
        }
        private DateTime deadline;

        /// <summary>
        /// Starts at -1 and ignores values of zero or below, so RefreshAsync does nothing until a
        /// positive count is assigned; each accepted change raises RangeChanged.
        /// </summary>
        public int GraphNumBuckets
        {
            get
            {
                return bucketCount;
            }
            set
            {
                if (value > 0 && bucketCount != value)
                {
                    bucketCount = value;
                    RangeChanged?.Invoke(this, DisplayTime, HistoryStoredSpan);
                }
            }
        }
        private int bucketCount = -1;

        /// <summary>
        /// Returns the position of exactTime as a bucket offset rather than a fraction: with a 60
        /// minute window and 60 buckets, a time 15 minutes after the start gives 15/60 × 60 = 15. A
        /// zero-length window returns 0.
        /// </summary>
        public double PercentAlongWindow(DateTime exactTime)
        {
            if (DisplayTime == GetWindowStart())
            {
                return 0.0;
            }
            return (exactTime - GetWindowStart()).TotalSeconds / (DisplayTime - GetWindowStart()).TotalSeconds * GraphNumBuckets;
        }

        /// <summary>
        /// Width of one bucket in ticks: a one hour span (36,000,000,000 ticks) over 60 buckets
        /// gives 600,000,000 ticks, i.e. 60 seconds.
        /// </summary>
        public long GetDivisionTicks()
        {
            return HistoryStoredSpan.Ticks / GraphNumBuckets;
        }

        public float ResolveSampleRate()
        {
            return valueProvider?.Invoke(this) ?? SampleRate;
        }

        public void NotifySampleRateChanged()
        {
            SampleRateChanged?.Invoke(sampleRate);
        }

        /// <summary>
        /// Zero and unchanged values are ignored, so SampleRate cannot be set to 0; Initialize
        /// writes -1 directly, which the first BuildGraphPoints call replaces with any positive
        /// peak.
        /// </summary>
        public float SampleRate
        {
            get
            {
                return sampleRate;
            }
            set
            {
                if (sampleRate != value && value != 0f)
                {
                    sampleRate = value;
                    NotifySampleRateChanged();
                }
            }
        }
        private float sampleRate;

        /// <summary>
        /// ReadyForNewQueryChanged is raised only on a real change of the flag.
        /// </summary>
        public bool IsReadyForNewQuery
        {
            get
            {
                return readyForNewQuery;
            }
            set
            {
                if (readyForNewQuery != value)
                {
                    readyForNewQuery = value;
                    ReadyForNewQueryChanged?.Invoke(this);
                }
            }
        }
        private bool readyForNewQuery;

        private bool monitoringStarted;
        private bool refreshSuspended;
        /// <summary>
        /// Reused output buffer for BuildGraphPoints, reallocated only when the required point
        /// count changes.
        /// </summary>
        private GraphPoint[] graphPoints;
        private IHostEvents hostEvents;
        private AxisScale axisScale;
        /// <summary>
        /// Loaded buckets keyed by tick time; every read and write of it goes through historyLock,
        /// because the monitor loop and UI-facing calls reach it from different threads.
        /// </summary>
        private ChangeLog history = new ChangeLog();
        private object historyLock = new object();
        private IList<IComment> comments = new List<IComment>();
        private bool commentsNeedRefetched = true;
        /// <summary>
        /// Snapshot from the previous refresh; RefreshAsync loads the full request only when the
        /// new snapshot differs from it.
        /// </summary>
        private BucketState lastState = new BucketState();
        /// <summary>
        /// Released whenever the range changes and on Dispose; MonitorAsync waits on it between
        /// refreshes.
        /// </summary>
        private global::A.Signal syncSignal = new global::A.Signal();
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Both cache keys start as NaN, which compares unequal to everything, so the first
        /// BuildAxisScale call always computes a scale.
        /// </summary>
        private float refreshIntervalPeaked = float.NaN;
        private double hostRefreshIntervalPeakedPerDP = double.NaN;

        /// <summary>
        /// Joins the collector ID and host ID with a fixed separator; Initialize uses it to form
        /// ID.
        /// </summary>
        public static string BuildKey(string v, int w)
        {
            return v + StringTable.GetString118() + w.ToString();
        }

        /// <summary>
        /// Only when the collector knows the host named in the event does this compare the tracked
        /// host's preferred name and raise HostChanged if it changed.
        /// </summary>
        private Task OnHostNameChanged(IHostNameResolutionArgs v)
        {
            IHost host = this.Collector.GetHost(v.HostID);
            if (host != null)
            {
                RefreshPreferredName();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fields are assigned directly so no change events fire during setup. Collector must be
        /// set before BuildKey reads it, and DisplayTime is read only after displayTime is set, so
        /// the window end and deadline fall back to the saved end time (or the current time) when
        /// their saved values are MinValue. The RangeChanged subscription is what lets later range
        /// changes wake the monitor loop.
        /// </summary>
        public void Initialize(ICollector collector, IHost host, ClockSkewTracker clockSkewTracker, HostOptions graphSettings, LicenseStatusMode licenseStatus)
        {
            this.Collector = collector;
            this.LicenseStatus = licenseStatus;
            this.Binding = new HostBinding(this, clockSkewTracker);
            this.GraphSettings = graphSettings;
            displayTime = GraphSettings.EndTimeDisplay;
            historyStoredSpan = GraphSettings.HistoryStoredSpan;
            ID = BuildKey(collector.CollectorID, host.HostID);
            Host = host;
            sampleRate = -1f;
            windowEnd = GraphSettings.WindowEnd != DateTime.MinValue ? GraphSettings.WindowEnd : DisplayTime;
            deadline = GraphSettings.Deadline != DateTime.MinValue ? GraphSettings.Deadline : DisplayTime;
            RangeChanged += new RangeChangedHandler(this.OnRangeChanged);
        }

        /// <summary>
        /// Needs Initialize first because it reads Collector and Host; Dispose removes both
        /// handlers.
        /// </summary>
        public void SubscribeHostEvents()
        {
            hostEvents = this.Collector.GetHostEvents(Host.HostID);
            hostEvents.HostNameChangedAsync += new Events2.HostNameChangedHandler(this.OnHostNameChanged);
            this.Collector.CommentsChangedAsync += new Events2.CommentsChangedHandler(this.OnCommentsChanged);
        }

        /// <summary>
        /// Any range change wakes MonitorAsync, which then calls RefreshAsync.
        /// </summary>
        private void OnRangeChanged(HostLatencyTracker v, DateTime w, TimeSpan x)
        {
            ReleaseSyncGate();
        }

        /// <summary>
        /// The monitoring flag makes repeated calls start only one long-running loop; the loop
        /// lasts until Dispose cancels it or the collector reports Closed.
        /// </summary>
        public void EnsureMonitoring()
        {
            if (!monitoringStarted)
            {
                monitoringStarted = true;
                Task.Factory.StartNew<Task>(new Func<Task>(this.MonitorAsync), TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// Marks comments stale and raises RangeChanged, which in turn wakes the monitor loop.
        /// </summary>
        private Task OnCommentsChanged(ICommentChangeArgs v)
        {
            commentsNeedRefetched = true;
            RaiseRangeChanged();
            return Task.CompletedTask;
        }

        public void RaiseOpened()
        {
            Opened?.Invoke(this);
        }

        public void RaiseStopped()
        {
            Stopped?.Invoke();
        }

        /// <summary>
        /// Lets a caller force a refresh pass without changing the range.
        /// </summary>
        public void ReleaseSyncGate()
        {
            syncSignal.Release();
        }

        /// <summary>
        /// Callers hold historyLock, so the request built from history and the BucketState
        /// describing the window are taken from the same history state.
        /// </summary>
        private (ExportOptions, BucketState) CaptureState()
        {
            BucketState state = new BucketState();
            state.FirstLoadedTicks = history.FirstTicks;
            state.LastLoadedTicks = history.LastTicks;
            state.StartTicks = GetWindowStart().Ticks;
            state.EndTicks = DisplayTime.Ticks;
            state.DivisionTicks = GetDivisionTicks();
            state.WindowEndTicks = GetWindowEnd().Ticks;
            state.DeadlineTicks = Deadline.Ticks;
            state.BucketCount = GraphNumBuckets;
            state.Span = HistoryStoredSpan;
            state.CanRefresh = this.CanRefresh;
            state.CanPersist = this.CanPersist;
            ExportOptions request = history.BuildRequest(HistoryStoredSpan, GraphNumBuckets, this.CanRefresh, this.CanPersist, GetWindowStart(), DisplayTime, GetWindowEnd(), Deadline, GetDivisionTicks());
            return (request, state);
        }

        /// <summary>
        /// Skips when suspended or before a positive bucket count exists. If capturing the snapshot
        /// throws TimeoutException, the call either returns (resetOnTimeout false) or clears
        /// history and loads the whole window. Otherwise a gap search runs when includeRefresh is
        /// set; a found gap is loaded alone with includeRefresh false, while the full request is
        /// loaded only if it is non-empty, its start precedes its end and the window changed since
        /// lastState. lastState is updated even when nothing is loaded.
        /// </summary>
        public async Task RefreshAsync(bool resetOnTimeout, bool includeRefresh)
        {
            if (refreshSuspended || GraphNumBuckets <= 0)
            {
                return;
            }
            (ExportOptions, BucketState) captured = (null, null);
            bool timedOut = false;
            try
            {
                lock (historyLock)
                {
                    captured = CaptureState();
                }
            }
            catch (TimeoutException)
            {
                timedOut = true;
            }
            if (timedOut)
            {
                if (!resetOnTimeout)
                {
                    return;
                }
                lock (historyLock)
                {
                    history.Clear();
                    captured = CaptureState();
                }
                await LoadBucketsAsync(captured.Item1, captured.Item2, includeRefresh);
                lastState = captured.Item2;
                return;
            }
            ExportOptions request = captured.Item1;
            BucketState state = captured.Item2;
            ExportOptions missingRange = null;
            if (includeRefresh)
            {
                lock (historyLock)
                {
                    missingRange = history.FindMissingRange(displayTime - historyStoredSpan, displayTime, GetDivisionTicks());
                }
            }
            if (!request.IsEmpty && request.StartTicks < request.EndTicks && lastState.DiffersFrom(state) && missingRange == null)
            {
                await LoadBucketsAsync(request, state, includeRefresh);
            }
            else if (missingRange != null)
            {
                await LoadBucketsAsync(missingRange, state, false);
            }
            lastState = state;
        }

        /// <summary>
        /// Each pass waits for the signal, resets it, then stops if cancellation was requested or
        /// the collector is Closed; otherwise it refreshes without reset or refresh. Disconnect and
        /// cancellation end the loop silently, and any other exception is passed to Error, which
        /// also ends the loop.
        /// </summary>
        private async Task MonitorAsync()
        {
            try
            {
                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    await syncSignal.WaitAsync();
                    syncSignal.Reset();
                    bool stop = cancellationTokenSource.IsCancellationRequested;
                    if (!stop)
                    {
                        CollectorStatus status = await this.Collector.GetStatusAsync();
                        stop = status == CollectorStatus.Closed;
                    }
                    if (stop)
                    {
                        return;
                    }
                    await RefreshAsync(false, false);
                }
            }
            catch (Events.CollectorDisconnectedException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                if (Error != null)
                {
                    Error(ex);
                }
            }
        }

        /// <summary>
        /// Buckets inside five spans on either side of the window are kept. Example: span 1 hour
        /// with window 10:00–11:00 keeps 05:00–16:00. A request outside that range resets: padding
        /// is a fifth of the window, rounded down to whole divisions (12 minutes at 60 second
        /// buckets), so 09:48–11:12 is fetched and history is rebuilt.
        /// </summary>
        private async Task LoadBucketsAsync(ExportOptions request, BucketState state, bool includeRefresh)
        {
            // The Closed check below returns before ActiveChanged(false) or BucketsLoaded are
            // raised.
            ActiveChanged?.Invoke(true);
            DateTime startTime = new DateTime(request.StartTicks, DateTimeKind.Utc);
            DateTime endTime = new DateTime(request.EndTicks, DateTimeKind.Utc);
            long margin = state.Span.Ticks * 5L;
            long keepFrom = state.StartTicks - margin;
            long keepTo = state.EndTicks + margin;
            CollectorStatus status = await this.Collector.GetStatusAsync();
            if (status == CollectorStatus.Closed)
            {
                return;
            }
            bool reset = false;
            if (startTime.Ticks < keepFrom || endTime.Ticks > keepTo)
            {
                reset = true;
                long padding = (state.EndTicks - state.StartTicks) / 5L;
                padding -= padding % state.DivisionTicks;
                // These DateTimes are built without a kind, unlike the UTC ones above; only their
                // Ticks are used afterwards.
                startTime = new DateTime(state.StartTicks - padding);
                endTime = new DateTime(state.EndTicks + padding);
                state.LastLoadedTicks = long.MinValue;
                state.FirstLoadedTicks = long.MinValue;
            }
            // The fetch runs outside historyLock, so other readers of history are not blocked
            // while waiting on the collector.
            IDataPointBuckets dataPointBuckets = await this.Collector.GetDataPointBucketsAsync(Host.HostID, startTime, endTime, state.DivisionTicks, state.CanRefresh, includeRefresh, default(CancellationToken));
            lock (historyLock)
            {
                // A reset or a change in bucket count, span or refresh mode makes existing buckets
                // incompatible, so history starts over.
                if (reset || history.BucketCount != state.BucketCount || history.Span != state.Span || history.CanRefresh != state.CanRefresh)
                {
                    history.Clear();
                }
                else
                {
                    // The newest bucket at or before keepFrom is kept as an anchor while older
                    // buckets are removed from the front, so the oldest kept data still has an
                    // entry at or before the kept range.
                    KeyValuePair<long, IDataPointBucket> anchor = SeriesAggregator.MaxBy<KeyValuePair<long, IDataPointBucket>, long>(history.Buckets.Where(entry => entry.Key <= keepFrom), entry => entry.Key);
                    while (history.Buckets.Count > 0 && history.Buckets.Keys[0] < keepFrom && history.Buckets.Keys[0] != anchor.Key)
                    {
                        history.Buckets.RemoveAt(0);
                    }
                    while (history.Buckets.Count > 0 && history.Buckets.Keys[history.Buckets.Count - 1] > keepTo)
                    {
                        history.Buckets.RemoveAt(history.Buckets.Count - 1);
                    }
                    // A negative IndexOfTicks result is complemented to an insertion position;
                    // buckets between the start and end positions are removed because the fetched
                    // data replaces them.
                    int first = history.IndexOfTicks(startTime.Ticks);
                    int last = history.IndexOfTicks(endTime.Ticks);
                    if (first < 0)
                    {
                        first = ~first;
                    }
                    if (last < 0)
                    {
                        last = ~last;
                    }
                    if (last - first > 0)
                    {
                        if (first < 0)
                        {
                            first = 0;
                        }
                        if (last - first > history.Buckets.Count)
                        {
                            last = history.Buckets.Count - first;
                        }
                        history.Buckets.RemoveRange(first, last - first);
                    }
                }
                if (dataPointBuckets != null)
                {
                    foreach (IDataPointBucket point in dataPointBuckets.Points)
                    {
                        // Unit numbers count back from the end: with end 11:12, 60 second
                        // divisions and unit 3 the bucket is stored at 11:09, overwriting any
                        // bucket already at that key.
                        long offset = state.DivisionTicks * point.UnitNumber;
                        DateTime time = endTime - TimeSpan.FromTicks(offset);
                        point.MoreDetailAvailable = dataPointBuckets.MoreDetailAvailable;
                        history.Buckets[time.Ticks] = point;
                    }
                }
                // Loaded bounds are recomputed from what history now holds, long.MinValue when
                // empty, and history records the settings these buckets were loaded with.
                state.FirstLoadedTicks = history.Buckets.Count == 0 ? long.MinValue : history.Buckets.Keys[0];
                state.LastLoadedTicks = history.Buckets.Count == 0 ? long.MinValue : history.Buckets.Keys[history.Buckets.Count - 1];
                history.CanPersist = state.CanPersist;
                history.CanRefresh = state.CanRefresh;
                history.BucketCount = state.BucketCount;
                history.Span = state.Span;
            }
            // Completion events are raised only if the collector is still open after the load.
            CollectorStatus finalStatus = await this.Collector.GetStatusAsync();
            if (finalStatus != CollectorStatus.Closed)
            {
                ActiveChanged?.Invoke(false);
                BucketsLoaded?.Invoke(Host.HostID);
            }
        }

        /// <summary>
        /// Fills GraphNumBuckets + 2 slots from the newest slot backwards, walking history from the
        /// last bucket at or before the newest slot's start. Buckets sharing a slot are merged,
        /// slots not covered by a bucket's period become gaps or single-sample points, neighbouring
        /// values are then compared, and the rounded peak display value may update SampleRate.
        /// Returns an empty array when there is no end time or no history.
        /// </summary>
        public GraphPoint[] BuildGraphPoints()
        {
            float peak = 0f;
            lock (historyLock)
            {
                if (DisplayTime == DateTime.MinValue || history.Buckets.Count == 0)
                {
                    return new GraphPoint[0];
                }
                int pointCount = GraphNumBuckets + 2;
                if (graphPoints == null || graphPoints.Length != pointCount)
                {
                    graphPoints = new GraphPoint[pointCount];
                }
                // Points are reset rather than reallocated so the buffer returned by earlier calls
                // is refilled in place.
                for (int i = 0; i < graphPoints.Length; i++)
                {
                    GraphPoint point = graphPoints[i];
                    if (point == null)
                    {
                        point = new GraphPoint();
                        graphPoints[i] = point;
                    }
                    else
                    {
                        point.Reset();
                    }
                }
                long division = GetDivisionTicks();
                if (history.Buckets.Keys.Count == 0)
                {
                    return graphPoints;
                }
                // Binary search for the newest slot's start; when no key matches, the insertion
                // point is used, stepped back by one if it lies past the last key.
                long bucketTicks = GetBucketStartTicks(pointCount - 1, division);
                int index = ListSearch.BinarySearch<long>(history.Buckets.Keys, bucketTicks);
                if (index < 0)
                {
                    index = ~index;
                    if (index == history.Buckets.Keys.Count)
                    {
                        index--;
                    }
                }
                bucketTicks = history.Buckets.Keys[index];
                IDataPointBucket bucket = history.Buckets.Values[index];
                int gapIndex = -1;
                for (int slot = pointCount - 1; slot >= 0; slot--)
                {
                    GraphPoint point = graphPoints[slot];
                    long slotStart = GetBucketStartTicks(slot, division);
                    long slotEnd = slotStart + division;
                    // Collects the buckets between the current one and the slot start; they are
                    // merged with the current bucket only when the current bucket starts before
                    // the slot's end.
                    List<IDataPointBucket> list = new List<IDataPointBucket>();
                    while (index > 0 && history.Buckets.Keys[index - 1] >= slotStart)
                    {
                        if (bucketTicks < slotEnd)
                        {
                            list.Add(bucket);
                        }
                        index--;
                        bucket = history.Buckets.Values[index];
                        bucketTicks = history.Buckets.Keys[index];
                    }
                    if (list.Count > 0)
                    {
                        Seldevel.Entities.DataPointBucket dataPointBucket = new Seldevel.Entities.DataPointBucket();
                        // Counts are summed and averages and jitter are weighted by latency count:
                        // 2 samples at 10 and 6 at 20 give 8 samples averaging 2/8 × 10 + 6/8 × 20
                        // = 17.5. Minimum and maximum take the extremes of all merged buckets.
                        dataPointBucket.LatencyCount = bucket.LatencyCount + list.Sum(item => item.LatencyCount);
                        dataPointBucket.LostPacketCount = bucket.LostPacketCount + list.Sum(item => item.LostPacketCount);
                        dataPointBucket.AverageLatency = (float)bucket.LatencyCount / (float)dataPointBucket.LatencyCount * bucket.AverageLatency;
                        dataPointBucket.AverageLatency += list.Sum(item => (float)item.LatencyCount / (float)dataPointBucket.LatencyCount * item.AverageLatency);
                        dataPointBucket.Jitter = (float)bucket.LatencyCount / (float)dataPointBucket.LatencyCount * bucket.Jitter;
                        dataPointBucket.Jitter += list.Sum(item => (float)item.LatencyCount / (float)dataPointBucket.LatencyCount * item.Jitter);
                        dataPointBucket.IsStartTrace = list.Any(item => item.IsStartTrace);
                        dataPointBucket.FirstLatency = bucket.FirstLatency;
                        dataPointBucket.LatencyMinimum = Math.Min(bucket.LatencyMinimum, list.Min(item => item.LatencyMinimum));
                        dataPointBucket.LatencyMaximum = Math.Max(bucket.LatencyMaximum, list.Max(item => item.LatencyMaximum));
                        bucket = dataPointBucket;
                    }
                    if (bucketTicks >= slotStart)
                    {
                        // gapIndex holds the index of a start-trace bucket placed in the following
                        // slot; once an earlier slot is filled from a different bucket, that
                        // following slot is marked as a gap start.
                        if (gapIndex > -1 && gapIndex != index && slot < pointCount - 1)
                        {
                            graphPoints[slot + 1].IsGapStart = true;
                            gapIndex = -1;
                        }
                        // The bucket's period does not reach back to this slot's start. At the
                        // oldest bucket the slot becomes a gap with a NaN average; a start-trace
                        // bucket marks a gap; otherwise only its first sample is shown, counted as
                        // one received sample or one lost packet depending on whether FirstLatency
                        // is NaN.
                        if (slotStart < bucketTicks - bucket.Period)
                        {
                            if (index == 0)
                            {
                                point.IsGapStart = true;
                                bucket.AverageLatency = FloatComparer.NaN;
                                point.Index = slot;
                                point.HasData = true;
                                continue;
                            }
                            if (bucket.IsStartTrace)
                            {
                                point.IsGapStart = true;
                            }
                            else
                            {
                                point.RouteBitMask = bucket.RouteBitMask;
                                point.RouteHostLatencies = bucket.RouteHostLatencies;
                                point.RouteHostSentCount = bucket.RouteHostSentCount;
                                point.RouteHostLostCount = bucket.RouteHostLostCount;
                                point.RouteLength = bucket.RouteLength;
                                point.AverageLatency = bucket.FirstLatency;
                                point.Jitter = bucket.Jitter;
                                point.LatencyCount = FloatComparer.IsNaN(bucket.FirstLatency) ? 0 : 1;
                                point.LostPacketCount = FloatComparer.IsNaN(bucket.FirstLatency) ? 1 : 0;
                                point.IsNotParticipating = bucket.FirstIsNotParticipating;
                            }
                            gapIndex = -1;
                        }
                        else
                        {
                            point.RouteBitMask = bucket.RouteBitMask;
                            point.RouteLength = bucket.RouteLength;
                            point.RouteHostLatencies = bucket.RouteHostLatencies;
                            point.RouteHostSentCount = bucket.RouteHostSentCount;
                            point.RouteHostLostCount = bucket.RouteHostLostCount;
                            point.AverageLatency = bucket.AverageLatency;
                            point.Jitter = bucket.Jitter;
                            point.LatencyCount = bucket.LatencyCount;
                            point.LostPacketCount = bucket.LostPacketCount;
                            point.IsNotParticipating = bucket.HasNotParticipating;
                            gapIndex = (bucket.IsStartTrace ? index : (-1));
                        }
                        point.MinLatency = bucket.LatencyMinimum;
                        point.MaxLatency = bucket.LatencyMaximum;
                        point.Index = slot;
                        point.HasData = true;
                        // The peak is taken before the neighbour comparison below, from the values
                        // as placed.
                        if (point.DisplayValue > peak)
                        {
                            peak = point.DisplayValue;
                        }
                    }
                }
                // In ascending order, a point with data takes a non-negative neighbour's smaller
                // display or secondary value; the next-point checks also respect the current
                // point's limit, and the secondary value from the next point is only taken when
                // that point is present.
                for (int i = 0; i < graphPoints.Length; i++)
                {
                    GraphPoint current = graphPoints[i];
                    if (!current.HasData)
                    {
                        continue;
                    }
                    GraphPoint next = (i + 1 < graphPoints.Length) ? graphPoints[i + 1] : null;
                    GraphPoint previous = (i > 0) ? graphPoints[i - 1] : null;
                    if (previous != null)
                    {
                        if (current.DisplayValue > previous.DisplayValue && previous.DisplayValue >= 0f)
                        {
                            current.DisplayValue = previous.DisplayValue;
                        }
                        if (current.SecondaryValue > previous.SecondaryValue && previous.SecondaryValue >= 0f)
                        {
                            current.SecondaryValue = previous.SecondaryValue;
                        }
                    }
                    if (next != null)
                    {
                        if (current.DisplayValue > next.DisplayValue && next.DisplayValue >= 0f && (float.IsNaN(current.DisplayLimit) || next.DisplayValue < current.DisplayLimit))
                        {
                            current.DisplayValue = next.DisplayValue;
                        }
                        if (current.SecondaryValue > next.SecondaryValue && next.SecondaryValue >= 0f && (float.IsNaN(current.SecondaryLimit) || next.SecondaryValue < current.SecondaryLimit) && next.IsPresent)
                        {
                            current.SecondaryValue = next.SecondaryValue;
                        }
                    }
                }
                // The peak is rounded up to a readable maximum: 0.137 becomes 0.14, 2.34 becomes
                // 2.4, 7.2 becomes 8, and 43 becomes 5 × 10 + 10 = 60.
                if (peak < 0.2)
                {
                    peak = (float)Math.Ceiling(peak * 100f) / 100f;
                }
                else if (peak < 4f)
                {
                    peak = (float)Math.Ceiling(peak * 10f) / 10f;
                }
                else if (peak < 10f)
                {
                    peak = (float)Math.Ceiling(peak);
                }
                else
                {
                    peak = (float)Math.Ceiling(peak / 10f) * 10f + 10f;
                }
                // SampleRate rises to any higher peak but falls only when the peak is more than
                // 15% below it: from 100, a peak of 80 (20% below) replaces it, while 90 (10%
                // below) does not.
                if (peak > SampleRate)
                {
                    SampleRate = peak;
                }
                else if ((SampleRate - peak) / SampleRate > 0.15)
                {
                    SampleRate = peak;
                }
                return graphPoints;
            }
        }

        /// <summary>
        /// Results are cached by width and resolved peak. Aim for at most one step per 30 units of
        /// width, capped at ten steps, and round the raw step to 10, 20, 25, 50, 75 or 100 of its
        /// decade. Example: width 300 and peak 60 give raw step 6, rounded to 7.5; that makes 8
        /// steps of 37.5, and ticks at 262.5 down to 37.5, since the one at 0 fails the check for
        /// positions above 10.
        /// </summary>
        public AxisScale BuildAxisScale(DisplaySettings displaySettings, double width)
        {
            float peak = ResolveSampleRate();
            if (hostRefreshIntervalPeakedPerDP == width && refreshIntervalPeaked == peak)
            {
                return axisScale;
            }
            refreshIntervalPeaked = peak;
            hostRefreshIntervalPeakedPerDP = width;
            List<float> displayUpdatesPeakedAxis = new List<float>();
            double val = width / 30.0;
            if (val > 10.0)
            {
                val = 10.0;
            }
            double num = peak / val;
            // num2 is the rounded decimal exponent of the raw step; num3 holds the step's leading
            // two digits, so a single-digit num3 is scaled up by ten and the exponent lowered to
            // match.
            int num2 = (int)Math.Round(Math.Log10(num));
            int num3 = (int)Math.Round(num / Math.Pow(10.0, num2 - 1));
            if (num3 < 10)
            {
                num3 *= 10;
                num2--;
            }
            if (num3 <= 10)
            {
                num3 = 10;
            }
            else if (num3 <= 20)
            {
                num3 = 20;
            }
            else if (num3 <= 25)
            {
                num3 = 25;
            }
            else if (num3 <= 50)
            {
                num3 = 50;
            }
            else if (num3 <= 75)
            {
                num3 = 75;
            }
            else
            {
                num3 = 100;
            }
            num = Math.Round((double)(num3 / 10f), 2) * Math.Pow(10.0, num2);
            val = Math.Round(peak / num);
            double num4 = width / (peak / num);
            for (int i = 1; i <= val; i++)
            {
                float num5 = (float)(width - i * num4);
                if (num5 > 10f)
                {
                    displayUpdatesPeakedAxis.Add(num5);
                }
            }
            AxisScale scale = new AxisScale();
            scale.Ticks = displayUpdatesPeakedAxis;
            scale.Step = (float)num;
            axisScale = scale;
            // For steps below one, digits are counted from -num2 upward, up to 10, until the step
            // times 10 to that power is whole; 0.25 needs 2. The count is placed between two fixed
            // strings as the label format.
            if (num2 < 0)
            {
                int num6 = -num2;
                for (; Math.Round(num * Math.Pow(10.0, num6)) != num * Math.Pow(10.0, num6) && num6 < 10; num6++)
                {
                }
                axisScale.Format = StringTable.GetString119() + num6.ToString() + StringTable.GetString120();
            }
            return axisScale;
        }

        /// <summary>
        /// Rounds the bucket offset up for non-negative differences: a difference of 25 ticks with
        /// 10 per bucket gives (25 + 9) / 10 = 3, where GetBucketIndex gives 2.
        /// </summary>
        public int GetBucketIndexRounded(long ticks, long exactTime, long num)
        {
            return (int)((ticks - exactTime + num - 1L) / num);
        }

        /// <summary>
        /// Integer division truncates toward zero, so times before the start still land in bucket 0
        /// until a full bucket earlier.
        /// </summary>
        public int GetBucketIndex(long ticks, long exactTime, long num)
        {
            return (int)((ticks - exactTime) / num);
        }

        /// <summary>
        /// Index of the bucket containing ticks, counted from the window start in division-sized
        /// steps.
        /// </summary>
        public int GetIndexOfTicks(long ticks)
        {
            return GetBucketIndex(ticks, GetWindowStart().Ticks, GetDivisionTicks());
        }

        public int GetIndexOf(DateTime time)
        {
            return GetIndexOfTicks(time.Ticks);
        }

        /// <summary>
        /// Inverse of GetIndexOf: unit 3 with 60 second divisions is three minutes after the window
        /// start.
        /// </summary>
        public DateTime GetTimeAt(int unitNum)
        {
            return GetWindowStart() + TimeSpan.FromTicks(unitNum * GetDivisionTicks());
        }

        public long GetTicksAt(int unitNum)
        {
            return GetWindowStart().Ticks + unitNum * GetDivisionTicks();
        }

        /// <summary>
        /// The window start is aligned with FloorToWholePeriod using w, and slots then step by
        /// GetDivisionTicks, so slot starts stay on the same grid on every call.
        /// </summary>
        public long GetBucketStartTicks(int v, long w)
        {
            return Seldevel.Utils.DateTimeExtensions.FloorToWholePeriod(GetWindowStart(), w).Ticks + v * GetDivisionTicks();
        }

        /// <summary>
        /// Switches selection to Exact and records the limit; MarkForReload switches Exact back to
        /// RelativeToNow.
        /// </summary>
        public void RequestSync(DateTime v)
        {
            GraphSettings.GraphTimeSelectionMode = SyncMode.Exact;
            GraphSettings.FinalQueryLimit = v;
        }

        /// <summary>
        /// Removes buckets from the end while their key is at or after time and reports whether any
        /// were removed.
        /// </summary>
        public bool TrimAfter(DateTime time)
        {
            bool result = false;
            lock (historyLock)
            {
                while (history.Buckets.Count > 0 && history.Buckets.Keys[history.Buckets.Count - 1] >= time.Ticks)
                {
                    history.Buckets.RemoveAt(history.Buckets.Count - 1);
                    result = true;
                }
            }
            return result;
        }

        public IComment FindCommentWithinMinutes(DateTime time, double minutes, bool updateInternalCommentsIfNeeded = true)
        {
            return FindCommentWithin(time, TimeSpan.FromMinutes(minutes), updateInternalCommentsIfNeeded);
        }

        /// <summary>
        /// Starts the comment fetch without awaiting it, so the lookup that triggered it still
        /// reads the cached list.
        /// </summary>
        private void StartCommentRefresh()
        {
            Task.Run(new Func<Task>(RefreshCommentsAsync));
        }

        /// <summary>
        /// Clears the stale flag before awaiting, so a change reported during the fetch sets it
        /// again and causes another fetch later.
        /// </summary>
        public async Task<List<IComment>> FetchCommentsAsync()
        {
            commentsNeedRefetched = false;
            IList<IComment> all = await this.Collector.GetCommentsAsync();
            comments = all;
            return comments.ToList();
        }

        /// <summary>
        /// Returns the first comment in list order whose date is within span of time on either
        /// side, not necessarily the closest one; null when none match.
        /// </summary>
        public IComment FindCommentWithin(DateTime time, TimeSpan span, bool updateInternalCommentsIfNeeded = true)
        {
            IComment result = null;
            if (commentsNeedRefetched && updateInternalCommentsIfNeeded)
            {
                StartCommentRefresh();
            }
            foreach (IComment comment in comments)
            {
                if ((time - comment.Date).Duration() <= span)
                {
                    result = comment;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns cached comments dated inside the current window, possibly before a started
        /// refetch finishes.
        /// </summary>
        public List<IComment> GetCommentsInWindow(bool updateInternalCommentsIfNeeded = true)
        {
            if (commentsNeedRefetched && updateInternalCommentsIfNeeded)
            {
                StartCommentRefresh();
            }
            return comments.Where(IsInWindow).ToList();
        }

        /// <summary>
        /// max is the point index to describe; out-of-range indexes or a point that is not present
        /// give null. The points are rebuilt on every call, which can also update SampleRate. The
        /// text differs for one sample, several samples and none, and a route line is appended when
        /// the point has routes.
        /// </summary>
        public string DescribeBucket(DateTime t, int max)
        {
            if (max < 0 || max > GraphNumBuckets)
            {
                return null;
            }
            GraphPoint graphPoint = null;
            GraphPoint[] values = BuildGraphPoints();
            foreach (GraphPoint it in values)
            {
                if (it.Index == max)
                {
                    graphPoint = it;
                    break;
                }
            }
            if (graphPoint == null || !graphPoint.IsPresent)
            {
                return null;
            }
            string text = StringTable.GetString66();
            StringBuilder stringBuilder = new StringBuilder(StringTable.GetString121() + t.ToLocalTime().ToString() + StringTable.GetString33());
            if (graphPoint.LatencyCount == 1)
            {
                if (graphPoint.DisplayValue > 0f)
                {
                    stringBuilder.Append(Environment.NewLine + StringTable.GetString122() + Math.Round((double)graphPoint.DisplayValue, 2).ToString() + StringTable.GetString123());
                }
            }
            else if (graphPoint.LatencyCount > 1)
            {
                stringBuilder.Append(Environment.NewLine + StringTable.GetString124() + graphPoint.LatencyCount.ToString() + Environment.NewLine + StringTable.GetString125() + Math.Round((double)graphPoint.DisplayValue, 2).ToString() + StringTable.GetString123() + text + StringTable.GetString126() + Math.Round((double)graphPoint.AverageValue, 2).ToString() + StringTable.GetString123() + text + StringTable.GetString127() + Math.Round((double)graphPoint.PeakValue, 2).ToString() + StringTable.GetString123());
            }
            else
            {
                stringBuilder.Append(Environment.NewLine + StringTable.GetString128());
            }
            if (graphPoint.RouteCount > 0)
            {
                return stringBuilder.Append(Environment.NewLine + StringTable.GetString129() + Math.Round((double)graphPoint.RouteLength, 2).ToString() + StringTable.GetString130()).ToString();
            }
            return stringBuilder.ToString();
        }

        public void RaiseRefreshed()
        {
            Refreshed?.Invoke();
        }

        /// <summary>
        /// Unsubscribes handlers, then cancels before releasing the signal so the woken
        /// MonitorAsync sees the cancellation and returns.
        /// </summary>
        public void Dispose()
        {
            if (hostEvents != null)
            {
                hostEvents.HostNameChangedAsync -= new Events2.HostNameChangedHandler(this.OnHostNameChanged);
            }
            if (this.Collector != null)
            {
                this.Collector.CommentsChangedAsync -= new Events2.CommentsChangedHandler(this.OnCommentsChanged);
            }
            RangeChanged -= new RangeChangedHandler(this.OnRangeChanged);
            cancellationTokenSource.Cancel();
            syncSignal.Release();
        }

        private async Task RefreshCommentsAsync()
        {
            commentsNeedRefetched = false;
            IList<IComment> all = await this.Collector.GetCommentsAsync();
            comments = all;
        }

        /// <summary>
        /// Both window ends are inclusive.
        /// </summary>
        private bool IsInWindow(IComment comment)
        {
            return comment.Date <= DisplayTime && comment.Date >= GetWindowStart();
        }

        /// <summary>
        /// Snapshot of the window and load settings that RefreshAsync keeps to decide whether a
        /// full load is needed.
        /// </summary>
        public class BucketState
        {
            public long FirstLoadedTicks { get; set; }

            public long LastLoadedTicks { get; set; }

            public long StartTicks { get; set; }

            public long EndTicks { get; set; }

            public long DivisionTicks { get; set; }

            public long WindowEndTicks { get; set; }

            public long DeadlineTicks { get; set; }

            public int BucketCount { get; set; }

            public TimeSpan Span { get; set; }

            public bool CanRefresh { get; set; }

            public bool CanPersist { get; set; }

            /// <summary>
            /// Compares the ten fields other than Span; any difference counts as a change.
            /// </summary>
            public bool DiffersFrom(BucketState other)
            {
                return FirstLoadedTicks != other.FirstLoadedTicks || LastLoadedTicks != other.LastLoadedTicks || StartTicks != other.StartTicks || EndTicks != other.EndTicks || DivisionTicks != other.DivisionTicks || WindowEndTicks != other.WindowEndTicks || DeadlineTicks != other.DeadlineTicks || BucketCount != other.BucketCount || CanRefresh != other.CanRefresh || CanPersist != other.CanPersist;
            }
        }

        public partial class AxisScale
        {
            public List<float> Ticks { get; set; }

            public float Step { get; set; }

            public string Format { get; set; }

            /// <summary>
            /// Defaults to the general number format; BuildAxisScale replaces Format only when the
            /// step is below one.
            /// </summary>
            public AxisScale()
            {
                Format = StringTable.GetNumberFormat();
            }
        }
    }
}
