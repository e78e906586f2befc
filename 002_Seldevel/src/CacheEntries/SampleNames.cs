using System;
using System.Collections.Generic;
using System.Linq;

namespace CacheEntries
{
    /// <summary>
    /// The other names callers use for Sample's properties: method forms (Time(), Values()...),
    /// the obfuscated setters (A(DateTime), a(bool)...) and the names 005's storage uses.
    /// </summary>
    public static class SampleNames
    {
        public static long Id(this Sample s) { return s.Id; }
        public static long Key(this Sample s) { return s.Key; }
        public static RouteEntry Reference(this Sample s) { return s.Reference; }
        public static bool IsPinned(this Sample s) { return s.IsPinned; }
        public static bool IsReady(this Sample s) { return s.IsReady; }
        public static bool IsFlagged(this Sample s) { return s.IsFlagged; }
        public static bool IsHidden(this Sample s) { return s.IsHidden; }
        public static DateTime Time(this Sample s) { return s.Time; }
        public static TimeSpan Duration(this Sample s) { return s.Duration; }
        public static RouteSource Values(this Sample s) { return s.Values; }

        /// <summary>Sets the time.</summary>
        public static void A(this Sample s, DateTime time) { s.Time = time; }
        /// <summary>Sets the duration (the trace interval it covers).</summary>
        public static void A(this Sample s, TimeSpan duration) { s.Duration = duration; }
        /// <summary>Sets the route.</summary>
        public static void A(this Sample s, RouteEntry route) { s.Reference = route; }
        /// <summary>Sets the id (the trace number).</summary>
        public static void A(this Sample s, long id) { s.Id = id; }
        /// <summary>Sets the id (the row id in the store).</summary>
        public static void a(this Sample s, long id) { s.Id = id; }
        /// <summary>Sets complete (all hops in).</summary>
        public static void a(this Sample s, bool ready) { s.IsReady = ready; }
        /// <summary>Sets whether the sample starts after a gap.</summary>
        public static void B(this Sample s, bool flagged) { s.IsFlagged = flagged; }
        /// <summary>Sets whether the trace reached its target (a pinned route length).</summary>
        public static void b(this Sample s, bool pinned) { s.IsPinned = pinned; }

        // 005 storage names (Cache.Sample).
        public static long GetId(this Sample s) { return s.Id; }
        public static DateTime GetTime(this Sample s) { return s.Time; }
        public static RouteEntry B(this Sample s) { return s.Reference; }
        public static RouteEntry GetItem(this Sample s) { return s.Reference; }
        public static DateTime d(this Sample s) { return s.Time; }
        public static TimeSpan E(this Sample s) { return s.Duration; }
        public static RouteSource e(this Sample s) { return s.Values; }
        public static RouteSource GetValues(this Sample s) { return s.Values; }
        public static void SetTimestamp(this Sample s, DateTime time) { s.Time = time; }
        public static void SetIndex(this Sample s, long id) { s.Id = id; }
        public static void SetAfterLoss(this Sample s, bool afterLoss) { s.IsFlagged = afterLoss; }
        public static void SetInterval(this Sample s, TimeSpan interval) { s.Duration = interval; }
        public static void SetHistorical(this Sample s, bool historical) { s.IsReady = historical; }
    }

    /// <summary>The other names callers use for SampleSeries' members.</summary>
    public static class SampleSeriesNames
    {
        /// <summary>Adds a sample in time order.</summary>
        public static bool A(this SampleSeries series, Sample sample) { return series.Insert(sample); }

        /// <summary>Adds samples in time order.</summary>
        public static void A(this SampleSeries series, IEnumerable<Sample> samples)
        {
            foreach (Sample sample in samples.ToList())
            {
                series.Insert(sample);
            }
        }

        /// <summary>Index of the sample at the time, or the complement of where it would go.</summary>
        public static int A(this SampleSeries series, DateTime time) { return series.FindIndex(time); }

        /// <summary>The index range of the samples between the times.</summary>
        public static void A(this SampleSeries series, DateTime from, DateTime to, out int startIndex, out int endIndex)
        {
            series.GetRangeIndices(from, to, out startIndex, out endIndex);
        }

        public static bool TryAdd(this SampleSeries series, Sample sample)
        {
            if (series.ContainsKey(sample.Time))
            {
                return false;
            }
            series.Add(sample.Time, sample);
            return true;
        }

        public static void Add(this SampleSeries series, Sample sample) { series.Insert(sample); }
        public static IList<Sample> Samples(this SampleSeries series) { return series.Values; }
        public static IList<Sample> GetSamples(this SampleSeries series) { return series.Values; }
        public static IList<Sample> GetValues(this SampleSeries series) { return series.Values; }
    }

    /// <summary>The other names callers use for ItemRegistry's members.</summary>
    public static class ItemRegistryNames
    {
        public static RouteEntry A(this ItemRegistry registry, RouteEntry route, out bool existed) { return registry.GetOrAdd(route, out existed); }
        public static void a(this ItemRegistry registry, RouteEntry route) { registry.Add(route); }
        public static long a(this ItemRegistry registry) { return registry.CurrentId; }
        public static RouteEntry a(this ItemRegistry registry, long id) { return registry.FindById(id); }
        public static RouteEntry Find(this ItemRegistry registry, long id) { return registry.FindById(id); }
        public static void Remove(this ItemRegistry registry, RouteEntry route) { registry.Unregister(route); }
        public static IReadOnlyList<RouteEntry> GetAll(this ItemRegistry registry) { return registry.Items; }

        /// <summary>Registers a stored route that failed to load, under its own id, not active.</summary>
        public static void AddFailed(this ItemRegistry registry, RouteEntry route)
        {
            route.IsActive = false;
            registry.TryAdd(route);
        }
    }
}
