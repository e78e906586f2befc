/*
 * ScanController as the in-memory aggregation store of a session (App.Networking.DataValidator):
 * the entries a collector aggregates (one CacheEntry per host and period) are kept in its page
 * (PageCache); reads, summaries and purges work on that page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using Caching;
using CacheEntries;
using Collector;
using Seldevel.Controller;
using Seldevel.Model;
using HostEntry = Collector.HostEntry;

namespace Sessions
{
    public partial class ScanController
    {
        private string _sessionTitle;
        private DateTime _scanStart = DateTime.MinValue;
        private TimeSpan _interval = TimeSpan.Zero;
        private long _updateNumber;

        public PageCache Repository
        {
            get => GetRepository();
            set => SetRepository(value);
        }

        /// <summary>Starts a new scan: the page is emptied and the scan's start and interval noted.</summary>
        public Task StartScan(string sessionTitle, DateTime startTime, TimeSpan traceInterval, Profiler traceMode, Hosts targetHosts, Func<CollectorStatus> expectedStatus)
        {
            _sessionTitle = sessionTitle;
            _scanStart = startTime;
            _interval = traceInterval;
            GetRepository()?.Clear();
            Interlocked.Increment(ref _updateNumber);
            return Task.CompletedTask;
        }

        /// <summary>Aggregates the samples' values for one host into a record starting at <paramref name="startTime"/>.</summary>
        public TimingRecord CreateBatch(IEnumerable<Sample> columnIdentifiers, HostEntry hopIndex, DateTime startTime)
        {
            TimingRecord record = new TimingRecord(hopIndex?.HostID ?? 0, startTime);
            if (columnIdentifiers == null || hopIndex == null)
            {
                return record;
            }
            foreach (Sample sample in columnIdentifiers)
            {
                if (!TryGetLatency(sample, hopIndex.HostID, out float value))
                {
                    continue;
                }
                if (FloatComparer.A(value))
                {
                    record.AddLost();
                }
                else if (value >= 0f)
                {
                    record.AddLatency(value);
                }
            }
            return record;
        }

        /// <summary>Keeps an aggregated entry and tells listeners.</summary>
        public Task SaveRecord(CacheEntry wt)
        {
            PageCache page = GetRepository();
            if (wt == null || page == null)
            {
                return Task.CompletedTask;
            }
            page.Add(wt);
            Interlocked.Increment(ref _updateNumber);
            Updated?.Invoke(this, new ScanUpdateArgs(new[] { wt }));
            return Task.CompletedTask;
        }

        /// <summary>The entries of host <paramref name="id"/>, merged into periods of <paramref name="hopDataPeriod"/>.</summary>
        public Task<List<CacheEntry>> GetRecords(long id, TimeSpan hopDataPeriod)
        {
            List<CacheEntry> own = EntriesOf(id);
            if (hopDataPeriod <= TimeSpan.Zero)
            {
                return Task.FromResult(own);
            }
            List<CacheEntry> merged = own
                .GroupBy(e => new DateTime(e.StartTime.Ticks - e.StartTime.Ticks % hopDataPeriod.Ticks, e.StartTime.Kind))
                .Select(g => Merge((int)id, g.Key, hopDataPeriod, g.ToList()))
                .OrderBy(e => e.StartTime)
                .ToList();
            return Task.FromResult(merged);
        }

        /// <summary>A reader over the entries of host <paramref name="id"/>.</summary>
        public Task<IHistoryReader> GetScanResult(long id)
        {
            return Task.FromResult<IHistoryReader>(new PageReader(this, id));
        }

        /// <summary>Drops the entries of host <paramref name="watchdogInterval"/> (a host id).</summary>
        public Task DeleteRecord(long watchdogInterval)
        {
            PageCache page = GetRepository();
            if (page == null)
            {
                return Task.CompletedTask;
            }
            lock (page)
            {
                List<CacheEntry> kept = page.FindEntriesInRange(DateTime.MinValue, DateTime.MaxValue).Where(e => e.HostID != watchdogInterval).ToList();
                page.Clear();
                page.A(kept);
            }
            Interlocked.Increment(ref _updateNumber);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The in-memory store has no remote session to reconnect to: a retry succeeds when the
        /// store was started and holds entries to serve.
        /// </summary>
        public Task<bool> RetrySession(string host, int port)
        {
            PageCache page = GetRepository();
            return Task.FromResult(page != null && _scanStart != DateTime.MinValue && page.D());
        }

        /// <summary>
        /// The hosts with entries between the two times (rows), how many entries that range holds,
        /// and the store's update number.
        /// </summary>
        public Task<(List<int> rows, int appliedRange, long updateNumber)> SummarizeSession(ICollectorOptions matrixSettings, DateTime negotiatedStartTime, DateTime endTime)
        {
            IList<CacheEntry> inRange = GetRepository()?.FindEntriesInRange(negotiatedStartTime, endTime) ?? new List<CacheEntry>();
            List<int> rows = inRange.Select(e => e.HostID).Distinct().OrderBy(h => h).ToList();
            return Task.FromResult((rows, inRange.Count, Interlocked.Read(ref _updateNumber)));
        }

        /// <summary>
        /// Whether the store holds data for [start, end) newer than what the session holds
        /// (entries or samples past <paramref name="dataWindowStartTime"/>).
        /// </summary>
        public Task<bool> HasActivity(ICollectorOptions matrixSettings, DateTime sessionStartTime, DateTime updatedEndTime, DateTime dataWindowStartTime)
        {
            PageCache page = GetRepository();
            if (page == null || !page.D())
            {
                return Task.FromResult(false);
            }
            bool newer = page.FindEntriesInRange(sessionStartTime, updatedEndTime).Any(e => e.EndTime > dataWindowStartTime);
            DateTime? latest = page.LatestSampleTime;
            return Task.FromResult(newer || (latest.HasValue && latest.Value > dataWindowStartTime && latest.Value >= sessionStartTime && latest.Value < updatedEndTime));
        }

        /// <summary>Drops the entries that end at or before <paramref name="newStartTime"/>.</summary>
        public Task PurgeBefore(DateTime newStartTime)
        {
            GetRepository()?.RemoveBefore(newStartTime);
            Interlocked.Increment(ref _updateNumber);
            return Task.CompletedTask;
        }

        /// <summary>The sample's value for a host of its route (as Sample reads it).</summary>
        private static bool TryGetLatency(Sample sample, int hostId, out float value)
        {
            value = FloatComparer.NoValue;
            if (sample?.Reference == null || sample.Values == null || !sample.Reference.TryGetIndex(hostId, out var index))
            {
                return false;
            }
            lock (sample.Values)
            {
                if (sample.Reference.IsSequential && index > 0 && index <= sample.Values.Count)
                {
                    value = sample.Values.Values[index - 1];
                    return true;
                }
                return sample.Values.TryGetValue(index, out value);
            }
        }

        private List<CacheEntry> EntriesOf(long hostId)
        {
            PageCache page = GetRepository();
            if (page == null)
            {
                return new List<CacheEntry>();
            }
            return page.FindEntriesInRange(DateTime.MinValue, DateTime.MaxValue).Where(e => e.HostID == hostId).ToList();
        }

        private static CacheEntry Merge(int hostId, DateTime start, TimeSpan period, List<CacheEntry> parts)
        {
            int samples = parts.Sum(p => p.SampleCount);
            List<CacheEntry> answered = parts.Where(p => p.SampleCount > p.LostCount).ToList();
            int replies = answered.Sum(p => p.SampleCount - p.LostCount);
            return new CacheEntry(hostId, start, period)
            {
                SampleCount = samples,
                LostCount = parts.Sum(p => p.LostCount),
                MinLatency = answered.Count == 0 ? 0f : answered.Min(p => p.MinLatency),
                MaxLatency = answered.Count == 0 ? 0f : answered.Max(p => p.MaxLatency),
                AverageLatency = replies == 0 ? 0f : answered.Sum(p => p.AverageLatency * (p.SampleCount - p.LostCount)) / replies,
            };
        }

        /// <summary>Reads the page's entries of one host as aggregate records.</summary>
        private sealed class PageReader : IHistoryReader
        {
            private readonly ScanController owner;
            private readonly long hostId;

            public PageReader(ScanController owner, long hostId)
            {
                this.owner = owner;
                this.hostId = hostId;
            }

            public long Count => owner.EntriesOf(hostId).Count;

            public Task<List<RecordBase>> ReadRangeAsync(long id, DateTime start, DateTime end, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();
                List<RecordBase> records = owner.EntriesOf(id)
                    .Where(e => e.Overlaps(start, end))
                    .Select((e, i) => (RecordBase)new EntryRecord(e, i))
                    .ToList();
                return Task.FromResult(records);
            }

            public Task CloseAsync() => Task.CompletedTask;
        }

        /// <summary>An aggregated entry as an aggregate record.</summary>
        private sealed class EntryRecord : RecordBase
        {
            public EntryRecord(CacheEntry entry, int row)
            {
                MinMs = entry.MinLatency;
                MaxMs = entry.MaxLatency;
                AvgMs = entry.AverageLatency;
                StartTicks = entry.StartTime.Ticks;
                EndTicks = entry.EndTime.Ticks;
                IsFailed = entry.SampleCount > 0 && entry.LostCount >= entry.SampleCount;
                IsComplete = true;
                Fraction = entry.SampleCount == 0 ? 0f : (float)entry.LostCount / entry.SampleCount;
                Sequence = entry.HostID;
                RowIndex = row;
                CreatedAt = entry.StartTime;
            }

            public float MinMs { get; set; }
            public float MaxMs { get; set; }
            public float AvgMs { get; set; }
            public long EndTicks { get; set; }
            public long StartTicks { get; set; }
            public bool IsFailed { get; set; }
            public bool IsComplete { get; set; }
            public float Fraction { get; set; }
            public long TotalBytes { get; set; }
            public long Sequence { get; set; }
            public short Level { get; set; }
            public DateTime CreatedAt { get; }
            public int RowIndex { get; set; }
        }
    }
}
