using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using CacheEntries;
using Events;
using Events2;
using Utils;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;

namespace Collector
{
    /// <summary>
    /// What the collector does with its trace engine's results: completed samples are stored,
    /// completed traces and per-hop updates are raised to the clients (and to the per-host
    /// listeners), and host changes are stored and raised.
    /// </summary>
    public partial class CollectorService
    {
        /// <summary>A trace completed: the sample is stored (ad hoc sessions switch to persisted when due).</summary>
        private async Task ProcessSampleAsync(object sender, Sample sample)
        {
            if (sample == null)
                return;
            try
            {
                if (sample.Time > this.lastSeenTime)
                    this.lastSeenTime = sample.Time;
                await this.PersistAdHocIfDue(sample);
                if (this.mode == CollectorMode.Sentinel)
                    this.StatusBroadcast.Post(true);
            }
            catch (Exception ex)
            {
                this.exceptionOccurred?.Invoke(ex);
            }
        }

        /// <summary>
        /// A trace completed. A route the profiler had not met before (<paramref name="isNewRoute"/>)
        /// is stored; then the trace's completion is raised.
        /// </summary>
        private async Task HandleTraceEventAsync(Sample sample, bool isNewRoute)
        {
            if (sample == null)
                return;
            try
            {
                if (isNewRoute && sample.Reference != null)
                {
                    lock (this.PendingItems)
                    {
                        if (!this.PendingItems.Contains(sample.Reference))
                            this.PendingItems.Add(sample.Reference);
                    }
                    await this.SubmitItemAsync(sample.Reference);
                }

                var handler = this.traceComplete;
                if (handler != null)
                {
                    var args = new TraceEventArgs(this.collectorId, this.hosts.TargetHost?.HostID ?? 0, sample.Time);
                    args.SetDuration(sample.Duration);
                    args.SetIsError(true);
                    args.SetBytes(sample.Id);
                    var route = sample.Reference?.C();
                    if (route != null)
                    {
                        args.SetSamples(route.GetHostIDs());
                        if (route.LastHopNumber < sample.Values.Count)
                            args.SetRatio(sample.Values[route.LastHopNumber]);
                        args.SetThreadId(route.LastHopNumber);
                    }
                    await handler(args);
                }
            }
            catch (Exception ex)
            {
                this.exceptionOccurred?.Invoke(ex);
            }
        }

        /// <summary>A hop of a trace answered (or timed out): raised to the clients and to the hop's host listeners.</summary>
        private async Task ProcessPacketAsync(ITraceEventArgs args)
        {
            try
            {
                var handler = this.traceHop;
                if (handler != null)
                    await handler(args);

                HostCollector hostEvents;
                lock (this.entries)
                    this.entries.TryGetValue(args.HostID, out hostEvents);
                if (hostEvents != null)
                    await hostEvents.RaiseTraceHopAsync(args);
            }
            catch (Exception ex)
            {
                this.exceptionOccurred?.Invoke(ex);
            }
        }

        /// <summary>A host's name was resolved or changed: stored, then raised (to the host's listeners too).</summary>
        private async Task ResolveHostNameAsync(IHostNameResolutionArgs args)
        {
            try
            {
                var host = this.hosts.GetHostByHostID(args.HostID);
                if (host != null)
                    await this.SubmitSessionAsync(host);

                var handler = this.hostNameChanged;
                if (handler != null)
                    await handler(args);

                HostCollector hostEvents;
                lock (this.entries)
                    this.entries.TryGetValue(args.HostID, out hostEvents);
                if (hostEvents != null)
                    await hostEvents.RaiseHostNameChangedAsync(args);
            }
            catch (Exception ex)
            {
                this.exceptionOccurred?.Invoke(ex);
            }
        }

        /// <summary>A hop host was met for the first time: stored.</summary>
        private Task ProcessEventAsync(HostEntry host, long updateId) => this.SubmitSessionAsync(host);

        /// <summary>A host changed (address, alias): its stored row follows.</summary>
        private Task OnSourceUpdated(HostEntry host, long updateId) => this.DispatchSessionAsync(host);

        /// <summary>A cached sample that carries aggregated bucket data.</summary>
        private static bool HasBucketData(Sample sample) => sample != null && sample.Reference != null && sample.Values != null && sample.Values.Count > 0;

        /// <summary>The export's universal time format (ISO 8601 round trip).</summary>
        private static string FormatDate(DateTime time) => time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);

        /// <summary>The export's local time format (the machine's culture).</summary>
        private static string FormatLocalDateTime(DateTime time) => time.ToLocalTime().ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Requests of the collector's data views: aggregation of its stored samples when a view
        /// finds them missing (one pass at a time), and the licence level that rules its modes.
        /// </summary>
        private sealed class CollectorSyncRequests
        {
            private readonly CollectorService owner;
            private Func<LicenseStatusMode> licenseStatus;
            private int pending;

            public CollectorSyncRequests(CollectorService owner)
            {
                this.owner = owner;
            }

            public void SetLicenseStatusProvider(Func<LicenseStatusMode> provider) => this.licenseStatus = provider;

            /// <summary>The licence level (unknown until the ping server hands its provider).</summary>
            public LicenseStatusMode c() => this.licenseStatus?.Invoke() ?? LicenseStatusMode.Unknown;

            /// <summary>Runs an aggregation pass of the collector in the background unless one is under way.</summary>
            public void RequestSync(CollectorService collector, ProgressInfo progress, Action done)
            {
                collector = collector ?? this.owner;
                if (Interlocked.CompareExchange(ref this.pending, 1, 0) != 0)
                    return;
                Task.Run(async () =>
                {
                    try
                    {
                        await collector.ProcessSampleSetAggregationAsync(progress);
                    }
                    catch (Exception ex)
                    {
                        collector.exceptionOccurred?.Invoke(ex);
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this.pending, 0);
                        done?.Invoke();
                    }
                });
            }
        }

        /// <summary>Keeps the sample-id window of a sentinel sync read.</summary>
        private sealed class RangeFilter
        {
            public long maxTicks;
            public long minTicks;

            internal bool IsInRange(Sample sample) => sample.Id >= this.minTicks && sample.Id <= this.maxTicks;
        }

        /// <summary>Drops the loaded ranges that start after a new load's start.</summary>
        private sealed class StartTimeFilter
        {
            public DateTime startTime;

            internal bool IsAfterStart(DateRange range) => range.Start > this.startTime;
        }

        /// <summary>The collector's cached delegates (the compiler's lambda cache, by name).</summary>
        private sealed class DelegateCache
        {
            public static readonly DelegateCache Instance = new DelegateCache();

            /// <summary>The end of an aggregated entry (its start plus its bucket).</summary>
            internal DateTime? ComputeEndTime(Caching.CacheEntry entry) => entry?.GetEndTime();

            internal bool HasPositiveTotal(RouteEntry route) => route != null && route.a() > 0;

            internal RouteEntry CloneSampleGroup(RouteEntry route) => RouteEntry.A(route);

            internal IHost AsHost(HostEntry host) => host;

            internal long GetDataPointUnit(CommentRecord comment) => comment.CommentID;

            internal CommentRecord LatestDataPoint(IGrouping<long, CommentRecord> versions) => versions.OrderBy(c => c.C()).Last();

            internal DateTime GetDataPointTimeAlt(CommentRecord comment) => comment.Date;

            internal string BuildHostKey(HostEntry host) => host.ToString();
        }
    }
}
