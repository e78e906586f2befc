using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using CacheEntries;
using Caching;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using HostEntry = Collector.HostEntry;

namespace Collector
{
    /// <summary>
    /// The other names the collector and the ping server use for a stored session's members
    /// (<see cref="ICollectorOptions"/>): the method forms of its properties (GetName(), SetSource(...))
    /// and the obfuscated overloads, each joined to the declared member of the same shape.
    /// </summary>
    public static class CollectorOptionsNames
    {

        /// <summary>The session's row id (the key its aggregation is filed under).</summary>
        public static long a(this ICollectorOptions s) => s.Id;

        /// <summary>The session's id (its name).</summary>
        public static string B(this ICollectorOptions s) => s.Name;

        /// <summary>Stores a host's change (ApplyStatus).</summary>
        public static Task A(this ICollectorOptions s, HostEntry host) => s.ApplyStatus(host);

        /// <summary>Stores a comment's change (Configure).</summary>
        public static Task A(this ICollectorOptions s, CommentRecord comment) => s.Configure(comment);

        /// <summary>Stores a sample set (RecordItem).</summary>
        public static Task A(this ICollectorOptions s, Sample sample, Profiler profiler, Hosts hosts) => s.RecordItem(sample, profiler, hosts);

        /// <summary>Stores a route (ReportRecord).</summary>
        public static Task A(this ICollectorOptions s, RouteEntry route, Profiler profiler, Hosts hosts) => s.ReportRecord(route, profiler, hosts);

        /// <summary>Stores a host of the session's host list (ReportStatus).</summary>
        public static Task A(this ICollectorOptions s, HostEntry host, Profiler profiler, Hosts hosts) => s.ReportStatus(host, profiler, hosts);

        /// <summary>Brings the items after <paramref name="afterId"/> into the profiler (the one member of that shape: HasItem).</summary>
        public static Task<bool> A(this ICollectorOptions s, Profiler profiler, long afterId) => s.HasItem(profiler, afterId);

        /// <summary>The sample sets with ids in [from, to] of a session (ReadSamples, no limit).</summary>
        public static Task<Sample[]> A(this ICollectorOptions s, Profiler profiler, Hosts hosts, long from, long to, long sentinelId, CancellationToken token)
            => s.ReadSamples(profiler, hosts, from, to, 0, token);

        /// <summary>The sample sets between two times (ReadSamplesInRange).</summary>
        public static Task<List<Sample>> A(this ICollectorOptions s, Profiler profiler, Hosts hosts, DateTime start, DateTime end, CancellationToken token)
            => s.ReadSamplesInRange(profiler, hosts, start, end, token);

        /// <summary>Positions the session at a sample-set id the hub already holds (LoadAt).</summary>
        public static Task B(this ICollectorOptions s, long sampleSetId) => s.LoadAt(sampleSetId);

        /// <summary>The hub acknowledged the sample sets up to <paramref name="sampleSetId"/> (TrimTo).</summary>
        public static Task AcknowledgeSampleSetAsync(this ICollectorOptions s, long sampleSetId) => s.TrimTo(sampleSetId);

        /// <summary>The one Task&lt;long&gt; member of the session (CountItems).</summary>
        public static Task<long> k(this ICollectorOptions s) => s.CountItems();
    }

    /// <summary>The short name of <see cref="IHistoryReader.ReadRangeAsync"/>.</summary>
    public static class HistoryReaderNames
    {
        public static Task<List<RecordBase>> A(this IHistoryReader r, long hostId, DateTime start, DateTime end, CancellationToken token)
            => r.ReadRangeAsync(hostId, start, end, token);
    }

    /// <summary>The other names the collector uses for its aggregation store (<see cref="DataValidator"/>).</summary>
    public static class DataValidatorNames
    {
        /// <summary>Aggregates a session's samples (StartScan).</summary>
        public static Task A(this DataValidator v, string sessionId, DateTime startTime, TimeSpan bucketSize, Profiler profiler, Hosts hosts, Func<CollectorStatus> status)
            => v.StartScan(sessionId, startTime, bucketSize, profiler, hosts, status);

        /// <summary>Aggregates a session's samples, the bucket size in seconds as the settings keep it.</summary>
        public static Task A(this DataValidator v, string sessionId, DateTime startTime, int bucketSeconds, Profiler profiler, Hosts hosts, Func<CollectorStatus> status)
            => v.StartScan(sessionId, startTime, TimeSpan.FromSeconds(bucketSeconds), profiler, hosts, status);

        /// <summary>Drops a session's aggregation (DeleteRecord).</summary>
        public static Task a(this DataValidator v, long sessionDbId) => v.DeleteRecord(sessionDbId);

        /// <summary>The aggregated entries of a session at one bucket size (GetRecords).</summary>
        public static Task<List<CacheEntry>> LoadSamplesAsync(this DataValidator v, long sessionDbId, TimeSpan bucketSize) => v.GetRecords(sessionDbId, bucketSize);
    }
}
