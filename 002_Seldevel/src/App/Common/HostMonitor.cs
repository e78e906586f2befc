/*
 * Keeps one latency tracker per monitored host and keeps the trackers' time windows in step.
 * `trackers` maps each host to its tracker, and `hostsByKey` maps a collector-and-host key back to
 * the host so that `HandleTrace` can route an incoming trace event. Hosts enter through
 * `GetHostAsync` or `EnsureHostAsync`, which apply the filter and then call `AddHostAsync`.
 * `AddHostAsync` looks up the collector on the ping server and registers callbacks on the tracker
 * that lead back into this class. Range changes from a tracker flow through `OnRangeChanged` into
 * `SetTraceTimeWithOffset`, which pushes a start time and interval to every tracker while the
 * `isSyncing` flag blocks re-entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Events;

using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Utils;
using Sessions;

using Generic = System.Collections.Generic;

namespace App.Common
{
    public class HostMonitor
    {
        private MonitorContext context;
        /// <summary>
        /// Called with a host and its collector ID. The returned count goes to the tracker's
        /// `A(int)`, both for a newly added host and for every existing tracker at that moment.
        /// </summary>
        public delegate int SampleCountProvider(Seldevel.Model.IHost host, String categoryID);
        public SampleCountProvider SampleCounter;
        /// <summary>
        /// Set only by the constructor. It is read by `ComputeScaleSampleTime` and by the
        /// route-graph predicate.
        /// </summary>
        private bool isActive;
        /// <summary>
        /// Re-entry guard shared by `ShiftClock` and `SetTraceTimeWithOffset`. A nested call made
        /// while either loop runs returns at once and does nothing.
        /// </summary>
        private bool isSyncing;
        private LicenseStatusMode licenseStatus;
        private Seldevel.Controller.IPingServer pingServer;
        private Action<string, int> graphFlushed;
        /// <summary>
        /// Keys come from `HostLatencyTracker.BuildKey(collectorID, hostID)`. Entries are added
        /// only when the matching tracker was stored in `trackers`.
        /// </summary>
        private ConcurrentDictionary<String, Seldevel.Model.IHost> hostsByKey = new ConcurrentDictionary<string, Seldevel.Model.IHost>();
        /// <summary>
        /// The set of monitored hosts. Counts, enumerations and the graph-visibility divisor all
        /// use this dictionary.
        /// </summary>
        private ConcurrentDictionary<Seldevel.Model.IHost, HostLatencyTracker> trackers = new ConcurrentDictionary<Seldevel.Model.IHost, HostLatencyTracker>();
        private ClockSkewTracker clockSkew = new ClockSkewTracker();
        private ConnectionSettings settings = new ConnectionSettings();
        /// <summary>
        /// Last auto-scale value, so that `ComputeScaleSampleTime` notifies the other trackers only
        /// when the value changes.
        /// </summary>
        private float scaleSampleTime;

        /// <summary>
        /// `pinger` becomes `context`, and nearly every method dereferences it without a null
        /// check; only `ComputeScaleSampleTime` tests it for null. The third argument becomes the
        /// fixed `IsActive` value.
        /// </summary>
        public HostMonitor(Seldevel.Controller.IPingServer pingServer, MonitorContext pinger, Boolean showElevationDenied, LicenseStatusMode licenseStatusMode)
        {
            this.pingServer = pingServer;
            context = pinger;
            SetIsActive(showElevationDenied);
            SetLicenseStatus(licenseStatusMode);
        }
        #region Events

        /// <summary>
        /// Raised at the end of `SetTraceTimeWithOffset` with `(start - interval, start)`.
        /// </summary>
        public delegate void ClockShiftHandler(DateTime start, DateTime end);
        private ClockShiftHandler clockShifted;

        /// <summary>
        /// Lock-free subscription. The loop reads the delegate, builds the combined list and swaps
        /// it in only if nobody changed the field meanwhile; otherwise it retries with the newer
        /// list. When the field is null, `Combine` yields `value` alone.
        /// </summary>
        public void AddClockShifted(ClockShiftHandler value)
        {
            ClockShiftHandler current = clockShifted;
            ClockShiftHandler previous;
            do
            {
                previous = current;
                ClockShiftHandler combined = (ClockShiftHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref clockShifted, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// `Delegate.Remove` of a handler that was never added returns the list unchanged. Removing
        /// the last handler leaves null, which is why every raise site uses `?.`.
        /// </summary>
        public void RemoveClockShifted(ClockShiftHandler value)
        {
            ClockShiftHandler current = clockShifted;
            ClockShiftHandler previous;
            do
            {
                previous = current;
                ClockShiftHandler remaining = (ClockShiftHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref clockShifted, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Raised from `OnNowChanged` whenever a tracker reports a new end time.
        /// </summary>
        public delegate void TimestampHandler(DateTime end);
        private TimestampHandler timestampReached;

        public void AddTimestampReached(TimestampHandler value)
        {
            TimestampHandler current = timestampReached;
            TimestampHandler previous;
            do
            {
                previous = current;
                TimestampHandler combined = (TimestampHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref timestampReached, combined, previous);
            }
            while (current != previous);
        }

        public void RemoveTimestampReached(TimestampHandler value)
        {
            TimestampHandler current = timestampReached;
            TimestampHandler previous;
            do
            {
                previous = current;
                TimestampHandler remaining = (TimestampHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref timestampReached, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Raised by `AddHostAsync` with `IsActive` true and by `RemoveHost` with `IsActive` false.
        /// Each call gets a fresh `ConnectionSettings`.
        /// </summary>
        private Action<ConnectionSettings> collectorChanged;

        public void AddCollectorChanged(Action<ConnectionSettings> value)
        {
            Action<ConnectionSettings> current = collectorChanged;
            Action<ConnectionSettings> previous;
            do
            {
                previous = current;
                Action<ConnectionSettings> combined = (Action<ConnectionSettings>)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref collectorChanged, combined, previous);
            }
            while (current != previous);
        }

        public void RemoveCollectorChanged(Action<ConnectionSettings> value)
        {
            Action<ConnectionSettings> current = collectorChanged;
            Action<ConnectionSettings> previous;
            do
            {
                previous = current;
                Action<ConnectionSettings> remaining = (Action<ConnectionSettings>)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref collectorChanged, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Counts trackers, not `hostsByKey` entries.
        /// </summary>
        public int GetHostCount() => trackers.Count;

        /// <summary>
        /// Raised from `HandleTrace` after a row is appended, with the tracker's window start and
        /// `I()`.
        /// </summary>
        public delegate void TraceUpdateHandler(System.DateTime start, System.DateTime end);
        private TraceUpdateHandler traceUpdated;

        public void AddTraceUpdated(TraceUpdateHandler value)
        {
            TraceUpdateHandler current = traceUpdated;
            TraceUpdateHandler previous;
            do
            {
                previous = current;
                TraceUpdateHandler combined = (TraceUpdateHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref traceUpdated, combined, previous);
            }
            while (current != previous);
        }

        public void RemoveTraceUpdated(TraceUpdateHandler value)
        {
            TraceUpdateHandler current = traceUpdated;
            TraceUpdateHandler previous;
            do
            {
                previous = current;
                TraceUpdateHandler remaining = (TraceUpdateHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref traceUpdated, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Raised by `OnError` and by the per-tracker failures in the `SampleCounter` refresh loop,
        /// with the exception message and the exception.
        /// </summary>
        private ErrorHandler errorRaised;

        public void AddErrorRaised(ErrorHandler value)
        {
            ErrorHandler current = errorRaised;
            ErrorHandler previous;
            do
            {
                previous = current;
                ErrorHandler combined = (ErrorHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref errorRaised, combined, previous);
            }
            while (current != previous);
        }

        public void RemoveErrorRaised(ErrorHandler value)
        {
            ErrorHandler current = errorRaised;
            ErrorHandler previous;
            do
            {
                previous = current;
                ErrorHandler remaining = (ErrorHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref errorRaised, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Invoked by the parameterless callback each tracker gets in `AddHostAsync`, with that
        /// tracker's collector ID and host ID.
        /// </summary>
        public void AddGraphFlushed(Action<string, int> value)
        {
            Action<string, int> current = graphFlushed;
            Action<string, int> previous;
            do
            {
                previous = current;
                Action<string, int> combined = (Action<string, int>)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref graphFlushed, combined, previous);
            }
            while (current != previous);
        }

        public void RemoveGraphFlushed(Action<string, int> value)
        {
            Action<string, int> current = graphFlushed;
            Action<string, int> previous;
            do
            {
                previous = current;
                Action<string, int> remaining = (Action<string, int>)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref graphFlushed, remaining, previous);
            }
            while (current != previous);
        }

        #endregion Events

        #region Local Properties

        public Boolean IsActive() => isActive;
        private void SetIsActive(Boolean value) { isActive = value; }

        public LicenseStatusMode GetLicenseStatus() => licenseStatus;
        private void SetLicenseStatus(LicenseStatusMode value) { licenseStatus = value; }

        #endregion Properties

        /// <summary>
        /// Calls `RaiseStopped` on each tracker. Unlike `DisposeAll`, the trackers stay registered.
        /// </summary>
        public void FlushAll() 
        {
            foreach (KeyValuePair<Seldevel.Model.IHost, HostLatencyTracker> tracer in trackers)
            {
                tracer.Value.RaiseStopped();
            }
        }
        public void Shutdown() => DisposeAll();
        /// <summary>
        /// Disposes every tracker and then empties `trackers`. It raises no `collectorChanged`
        /// notifications and leaves `hostsByKey` untouched, unlike `RemoveHost`.
        /// </summary>
        public void DisposeAll()
        {
            foreach (KeyValuePair<Seldevel.Model.IHost, HostLatencyTracker> tracer in trackers)
            {
                tracer.Value.Dispose();
            }
            trackers.Clear();
        }
        public Func<int> GetSampleCountSource() => sampleCountSource;
        /// <summary>
        /// The default returns 0, so both graph predicates compute 0 / (n+1) = 0 until a real
        /// source is set.
        /// </summary>
        private Func<int> sampleCountSource = new Func<int>(() => { return 0; });
        public void SetSampleCountSource(Func<int> value) { sampleCountSource = value; }
        public Func<int> GetSampleCountFallback() => sampleCountFallback;
        private Func<int> sampleCountFallback = new Func<int>(() => { return 0; });
        public void SetSampleCountFallback(Func<int> value) { sampleCountFallback = value; }

        /// <summary>
        /// Builds and wires a tracker for `host`. Returns null when the ping server has no
        /// collector for `categoryID`; in that case the tracker is never initialized or stored.
        /// </summary>
        private async Task<HostLatencyTracker> AddHostAsync(Seldevel.Model.IHost host, string categoryID)
        {
            HostLatencyTracker _tracer = new HostLatencyTracker();
            // Jitter graphs show only for the Professional license and only when the average
            // sample count per tracker reaches `JitterHideHeight`. The count uses integer division
            // and the `trackers.Count` current at each call. Example: a source of 600 with 2
            // trackers gives 600 / 3 = 200.
            _tracer.A(new Func<bool>(() => { return GetLicenseStatus() == LicenseStatusMode.Professional && context.Cq.ShowJitterGraphs && GetSampleCountSource().Invoke() / (trackers.Count + 1) >= context.Cq.JitterHideHeight; }));
            // Same test against `RouteHideHeight`, and it also requires `IsActive()` to be false.
            _tracer.a(new Func<bool>(() => { return GetLicenseStatus() == LicenseStatusMode.Professional && context.Cq.ShowRouteGraph && GetSampleCountSource().Invoke() / (trackers.Count + 1) >= context.Cq.RouteHideHeight && !IsActive(); }));
            _tracer.valueProvider = ComputeScaleSampleTime;
            // The tracker's predicates and value provider are attached before this await, so they
            // are set even if the collector lookup fails.
            ICollector collector = await pingServer.GetCollectorByIDAsync(categoryID);
            HostLatencyTracker returnTracer = null;
            if (collector != null)
            {
                _tracer.Initialize(collector, host, clockSkew, context.CP, GetLicenseStatus());
                _tracer.SubscribeHostEvents();
                // With no `SampleCounter` set, the new tracker gets 0.
                int dNSLookupErrors = SampleCounter?.Invoke(host, categoryID) ?? 0;
                _tracer.A(new Events.ErrorHandler(OnError));
                _tracer.A(dNSLookupErrors);
                _tracer.A(new HostLatencyTracker.RangeChangedHandler(OnRangeChanged));
                _tracer.A(new HostLatencyTracker.NowChangedHandler(OnNowChanged));
                _tracer.A(new Action<HostLatencyTracker>(OnTrackerClosed));
                // Captures `_tracer` and reads its collector and host only when the callback
                // fires.
                _tracer.A(new Action(() => { graphFlushed?.Invoke(_tracer.B().CollectorID, _tracer.C().HostID); }));
                // Refreshes the counts of the trackers already present. A zero count is not
                // pushed, and a throwing counter is reported through `errorRaised` without
                // stopping the loop.
                if (SampleCounter != null)
                {
                    foreach (var keyValuePair in trackers)
                    {
                        try
                        {
                            // `?.` chains can hand the counter a null collector ID.
                            var count = SampleCounter(keyValuePair.Key, keyValuePair.Value?.B()?.CollectorID);
                            if (count != 0)
                                keyValuePair.Value.A(count);
                        }
                        catch (Exception ex)
                        {
                            errorRaised?.Invoke(ex.Message, ex);
                        }
                    }
                }
                // If the host was already added by a concurrent call, `TryAdd` fails and
                // `hostsByKey` keeps its existing entry. The notification and return below still
                // run.
                if (trackers.TryAdd(host, _tracer))
                {
                    hostsByKey.TryAdd(HostLatencyTracker.BuildKey(categoryID, host.HostID), host);
                }
                // The delegate is copied to a local so that a concurrent unsubscribe cannot turn
                // it null between the check and the call.
                Action<ConnectionSettings> handler = collectorChanged;
                if (handler != null)
                {
                    ConnectionSettings added = new ConnectionSettings();
                    added.SetRoute(_tracer);
                    added.SetLabel(categoryID);
                    added.SetRetryCount(host.HostID);
                    added.SetIsActive(true);
                    handler(added);
                }
                returnTracer = _tracer;
            }

            return returnTracer;
        }

        /// <summary>
        /// Returns the sample-time scale for `previous`. The value -2 for `ScaleSampleTimesMS`
        /// selects an automatic mode, a positive value is used directly, and any other value uses
        /// the tracker's own `O()`, with 10 as the default.
        /// </summary>
        public float ComputeScaleSampleTime(HostLatencyTracker previous)
        {
            // Auto mode applies only while `IsActive()` is false.
            if (context != null && context.Cq.ScaleSampleTimesMS == -2 && !IsActive())
            {
                float maxTimeSample = 0;
                // Takes the first positive `O()` in descending `e()` order. Example: with trackers
                // (e=5, O=0) and (e=3, O=12), the result is 12.
                foreach (var item in trackers.Values.OrderByDescending(x => (int)x.e()))
                {
                    if (item.O() > 0)
                    {
                        maxTimeSample = item.O();

                        break;
                    }
                }
                if (maxTimeSample <= 0)
                {
                    // No tracker had a positive value.
                    maxTimeSample = 10;
                }
                // When the value changes, every other tracker is told to recompute. `previous` is
                // skipped because it is the caller already receiving the result.
                if (scaleSampleTime != maxTimeSample)
                {
                    scaleSampleTime = maxTimeSample;
                    foreach (var item in trackers.Values.Where(x => x != previous).OrderByDescending(x => (int)x.e()))
                    {
                        item.NotifySampleRateChanged();
                    }
                }
                return maxTimeSample;
            }
            else
            {
                if (context != null && context.Cq.ScaleSampleTimesMS > 0)
                {
                    return context.Cq.ScaleSampleTimesMS;
                }
                else
                {
                    // `previous` must not be null on this path.
                    var maxTimeSample = previous.O();
                    if (maxTimeSample > 0)
                    {
                        return maxTimeSample;
                    }
                    else
                    {
                        return 10;
                    }
                }
            }
        }

        /// <summary>
        /// `RemoveHost` disposes the tracker and raises `collectorChanged`.
        /// </summary>
        private void OnTrackerClosed(HostLatencyTracker tracer)
        {
            RemoveHost(tracer.C());
        }

        private void OnError(Exception exception)
        {
            errorRaised?.Invoke(exception.Message, exception);
        }

        private void OnNowChanged(System.DateTime end)
        {
            timestampReached?.Invoke(end);
        }

        /// <summary>
        /// Passes `interval` to each tracker's `A(TimeSpan)` under the `isSyncing` guard.
        /// </summary>
        public void ShiftClock(TimeSpan interval)
        {
            if (isSyncing)
            {
                return;
            }
            isSyncing = true;
            try
            {
                foreach (var tracer in trackers.Values)
                {
                    tracer.A(interval);
                }
            }
            finally
            {
                // Clears the guard even if a tracker throws, so later syncs are not blocked.
                isSyncing = false;
            }
        }

        /// <summary>
        /// Raises `RangeChanged` on each tracker in turn. This method sets no guard of its own.
        /// </summary>
        public void ResetAll()
        {
            foreach (var tracer in trackers.Values)
            {
                tracer.RaiseRangeChanged();
            }
        }

        /// <summary>
        /// A zero offset makes `SetTraceTimeWithOffset` take the interval from the first tracker's
        /// `h()`.
        /// </summary>
        public void SetTraceTime(HostLatencyTracker tracer, DateTime start) => SetTraceTimeWithOffset(tracer, start, TimeSpan.Zero);

        /// <summary>
        /// Pushes one start time and interval to every tracker and then raises `clockShifted`. A
        /// call that arrives while a sync is running is dropped.
        /// </summary>
        public void SetTraceTimeWithOffset(HostLatencyTracker tracer, DateTime start, TimeSpan interval)
        {
            if (isSyncing)
            {
                return;
            }
            else
            {
                isSyncing = true;
                // When `CP.D()` is false, `CP.B(start)` is called before `CP.A(interval)`. The
                // original interval is passed even if it is zero.
                if (!context.CP.D())
                {
                    context.CP.B(start);
                }
                context.CP.A(interval);
                try
                {
                    foreach (var item in trackers.Values)
                    {
                        if (context.CP.D())
                        {
                            // With `CP.D()` true, a tracker keeps its own `l()` and falls back to
                            // `start` only when `l()` is `DateTime.MinValue`.
                            if (item.l() != DateTime.MinValue)
                            {
                                item.A(item.l());
                            }
                            else
                            {
                                item.A(start);
                            }
                        }
                        else
                        {
                            // Otherwise the earlier of `start` and a set `l()` is used. Example:
                            // with `l()` = 10:00 and `start` = 10:05 the tracker gets 10:00; with
                            // `start` = 09:55 it gets 09:55.
                            if (start > item.l() && item.l() != DateTime.MinValue)
                                item.A(item.l());
                            else item.A(start);
                        }
                        // `interval` is reassigned, so the first tracker's `h()` also applies to
                        // every later tracker and to the event below. Example: `start` 12:00 with
                        // `h()` = 5 min raises (11:55, 12:00).
                        if (interval == TimeSpan.Zero)
                        {
                            interval = item.h();
                        }
                        item.A(interval);
                    }

                    clockShifted?.Invoke(start - interval, start);
                }
                finally
                {
                    // Released in `finally` so that one failing tracker does not block every later
                    // sync.
                    isSyncing = false;
                }
            }
        }

        /// <summary>
        /// Reached through each tracker's range-changed callback.
        /// </summary>
        private void OnRangeChanged(HostLatencyTracker tracer, DateTime start, TimeSpan interval)
        {
            // `CP.A(bool)` is updated only when both `l()` and `I()` are set, and it gets the
            // result of comparing them for equality.
            if (tracer.l() != DateTime.MinValue && tracer.I() != DateTime.MinValue)
            {
                context.CP.A(tracer.I() == tracer.l());
            }
            clockSkew.A(interval);
            // A range change raised while a sync is running hits the `isSyncing` guard and is
            // dropped.
            SetTraceTimeWithOffset(tracer, start, interval);
        }

        /// <summary>
        /// Returns null when no host was stored under that collector-and-host key.
        /// </summary>
        private Seldevel.Model.IHost FindHost(string collectorID, int hostID)
        {
            string s = HostLatencyTracker.BuildKey(collectorID, hostID);
            _ = hostsByKey.TryGetValue(s, out Seldevel.Model.IHost host);
            return host;
        }

        /// <summary>
        /// Works as a toggle: a host that is already tracked is removed and nothing is added;
        /// otherwise it goes through `GetHostAsync`.
        /// </summary>
        public async Task EnsureHostAsync(Seldevel.Model.IHost host, String categoryID)
        {
            if (trackers.ContainsKey(host))
            {
                RemoveHost(host);
                return;
            }
            await GetHostAsync(host, categoryID);
        }

        /// <summary>
        /// An existing tracker is returned after `A(true)`. A new host is added only if the filter
        /// accepts it. Returns null when the filter rejects the host or the collector is missing.
        /// </summary>
        public async Task<HostLatencyTracker> GetHostAsync(Seldevel.Model.IHost host, String categoryID)
        {
            if (trackers.TryGetValue(host, out HostLatencyTracker tracer))
            {
                tracer.A(true);
                return tracer;
            }
            if (GetFilter().Invoke(host, categoryID))
            {
                return await AddHostAsync(host, categoryID);
            }
            return null;
        }

        public HostFilter GetFilter() => filter;
        public void SetFilter(HostFilter value) { filter = value; }

        /// <summary>
        /// The default filter accepts every host.
        /// </summary>
        private HostFilter filter = new HostFilter(delegate (Seldevel.Model.IHost host, string categoryID) { return true; });

        #region Some Accessors

        /// <summary>
        /// `ConcurrentDictionary` enumeration has no defined order, so this returns any one
        /// tracker, or null when there are none.
        /// </summary>
        public HostLatencyTracker GetFirstTrace()
        {
            foreach (KeyValuePair<Seldevel.Model.IHost, HostLatencyTracker> keyValuePair in trackers)
            {
                return keyValuePair.Value;
            }
            return null;
        }

        public HostLatencyTracker GetTrace(Seldevel.Model.IHost host)
        {
            HostLatencyTracker tracer;
            if (!trackers.TryGetValue(host, out tracer))
            {
                tracer = null;
            }
            return tracer;
        }

        /// <summary>
        /// Linear scan that matches on the tracker's `C().HostID` and `B().CollectorID`.
        /// </summary>
        public HostLatencyTracker FindTrace(int HostID, String CollectorID)
        {
            return trackers.Values.FirstOrDefault<HostLatencyTracker>((HostLatencyTracker x) => x.C().HostID == HostID && x.B().CollectorID == CollectorID);
        }

        public bool ContainsHost(Seldevel.Model.IHost host)
        {
            // Needed because `ConcurrentDictionary.ContainsKey` throws on a null key.
            if (host == null)
            {
                return false;
            }
            return trackers.ContainsKey(host);
        }

        public bool HasTrace(int HostID, String CollectorID)
        {
            return trackers.Any(delegate (KeyValuePair<Seldevel.Model.IHost, HostLatencyTracker> keyValuePair) { return keyValuePair.Value.C().HostID == HostID && keyValuePair.Value.B().CollectorID == CollectorID; });
        }

        /// <summary>
        /// Matches on the dictionary key's `HostID`. When nothing matches, `FirstOrDefault` returns
        /// a default pair whose `Key` is null.
        /// </summary>
        public void RemoveTraceById(int HostID, String CollectorID)
        {
            var keypair = trackers.FirstOrDefault(delegate (KeyValuePair<Seldevel.Model.IHost, HostLatencyTracker> x) { return x.Key.HostID == HostID && x.Value.B().CollectorID == CollectorID; });
            if (keypair.Key != null)
            {
                RemoveHost(keypair.Key);
            }
        }

        /// <summary>
        /// Drops the tracker and its `hostsByKey` entry and disposes it. It then notifies
        /// subscribers with `IsActive` false, host ID and collector ID.
        /// </summary>
        public void RemoveHost(Seldevel.Model.IHost host)
        {
            String CollectorId = String.Empty;
            HostLatencyTracker tracer;
            if (trackers.TryRemove(host, out tracer))
            {
                CollectorId = tracer.B()?.CollectorID;
                {
                    // Removes the entry under the key returned by `c()`, not under a rebuilt
                    // `BuildKey`.
                    _ = hostsByKey.TryRemove(tracer.c(), out _);
                }
                tracer.Dispose();
            }
            // The notification is sent even when the host was not tracked. In that case the label
            // keeps its initial empty value.
            Action<ConnectionSettings> handler = collectorChanged;
            if (handler == null)
            {
                return;
            }
            ConnectionSettings removed = new ConnectionSettings();
            removed.SetIsActive(false);
            removed.SetRetryCount(host.HostID);
            removed.SetLabel(CollectorId);
            handler(removed);
        }

        /// <summary>
        /// The list is built from each tracker's `C()`, not from the dictionary keys, and it is a
        /// new list each call.
        /// </summary>
        public List<Seldevel.Model.IHost> GetHosts()
        {
            List<Seldevel.Model.IHost> hosts = new List<Seldevel.Model.IHost>();
            foreach (var tracer in trackers)
            {
                hosts.Add(tracer.Value.C());
            }
            return hosts;
        }

        public Generic.ICollection<HostLatencyTracker> GetTraces() => trackers.Values;

        public Boolean HasHosts() => trackers.Count > 0;

        /// <summary>
        /// Routes a trace event to its tracker through `hostsByKey`. Events for unknown hosts or
        /// hosts without a tracker are ignored.
        /// </summary>
        public void HandleTrace(Seldevel.Model.ITraceEventArgs e, Boolean appendAsRow = true)
        {
            HostLatencyTracker tracer;
            Seldevel.Model.IHost host = FindHost(e.CollectorID, e.HostID);
            if (host == null)
            {
                return;
            }
            if (!trackers.TryGetValue(host, out tracer))
            {
                return;
            }
            if (appendAsRow && context.CP.D())
            {
                // A tracker whose `e()` is still 0 gets the event's hop number before trimming.
                if (tracer.e() == 0)
                {
                    tracer.A(e.HopNumber);
                }
                // The period passed to `FloorToWholePeriod` is the tracker's division ticks minus
                // the event's interval ticks.
                bool flag2 = tracer.TrimAfter(e.TraceDate.FloorToWholePeriod(tracer.GetDivisionTicks() - e.TraceInterval.Ticks));
                // Only events at or after `l()` are appended and raise `traceUpdated`. An older
                // event only releases the sync gate, and only if the trim reported a change.
                if (e.TraceDate >= tracer.l())
                {
                    tracer.A(e.HopNumber);
                    tracer.b(e.TraceDate);
                    tracer.A(tracer.l());
                    traceUpdated?.Invoke(tracer.GetWindowStart(), tracer.I());
                    return;
                }
                else if (flag2)
                {
                    tracer.ReleaseSyncGate();
                    return;
                }
                else
                {
                    return;
                }
            }
            else if (e.TraceDate > tracer.l())
            {
                // When not appending as a row, or when `CP.D()` is false, only a newer trace date
                // is passed to `b()`.
                tracer.b(e.TraceDate);
            }
        }
        #endregion Some Accessors
    }
}
