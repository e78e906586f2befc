namespace App.Common
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using CacheEntries;
    using Seldevel.Model;

    /// <summary>
    /// The loaded history of one tracker: the data point buckets by their start time (ticks), and the
    /// settings they were loaded with (bucket count, span, refresh and persist modes).
    /// </summary>
    public class ChangeLog
    {
        public BucketList Buckets { get; } = new BucketList();

        public int BucketCount { get; set; }

        public TimeSpan Span { get; set; }

        public bool CanRefresh { get; set; }

        public bool CanPersist { get; set; }

        /// <summary>The ticks of the first loaded bucket, long.MinValue when nothing is loaded.</summary>
        public long FirstTicks => Buckets.Count == 0 ? long.MinValue : Buckets.Keys[0];

        /// <summary>The ticks of the last loaded bucket, long.MinValue when nothing is loaded.</summary>
        public long LastTicks => Buckets.Count == 0 ? long.MinValue : Buckets.Keys[Buckets.Count - 1];

        public void Clear()
        {
            Buckets.Clear();
        }

        /// <summary>The index of the bucket at the ticks, or the complement of where it would go.</summary>
        public int IndexOfTicks(long ticks)
        {
            return ListSearch.BinarySearch<long>(Buckets.Keys, ticks);
        }

        /// <summary>
        /// The range to load for the given window: all of it when nothing is loaded or the history was loaded
        /// with other settings; otherwise the part of the window not yet covered by the loaded buckets
        /// (an empty range when everything is loaded).
        /// </summary>
        public ExportOptions BuildRequest(TimeSpan span, int bucketCount, bool canRefresh, bool canPersist, DateTime start, DateTime end, DateTime windowEnd, DateTime deadline, long divisionTicks)
        {
            ExportOptions request = new ExportOptions();
            if (Buckets.Count == 0 || bucketCount != BucketCount || span != Span || canRefresh != CanRefresh || canPersist != CanPersist)
            {
                request.SetStart(start.Ticks);
                request.SetEnd(end.Ticks);
                return request;
            }
            ExportOptions missing = FindMissingRange(start, end, divisionTicks);
            if (missing != null)
            {
                return missing;
            }
            return request;
        }

        /// <summary>
        /// The part of [start, end] before the first or after the last loaded bucket (both sides: the range
        /// spanning them), or null when the loaded buckets cover the window.
        /// </summary>
        public ExportOptions FindMissingRange(DateTime start, DateTime end, long divisionTicks)
        {
            ExportOptions range = new ExportOptions();
            if (Buckets.Count == 0)
            {
                range.SetStart(start.Ticks);
                range.SetEnd(end.Ticks);
                return range;
            }
            bool missingStart = start.Ticks < FirstTicks;
            bool missingEnd = end.Ticks > LastTicks + divisionTicks;
            if (!missingStart && !missingEnd)
            {
                return null;
            }
            range.SetStart(missingStart ? start.Ticks : LastTicks);
            range.SetEnd(missingEnd ? end.Ticks : FirstTicks);
            return range;
        }

        /// <summary>Buckets sorted by their start ticks.</summary>
        public class BucketList : SortedList<long, IDataPointBucket>
        {
            public void RemoveRange(int index, int count)
            {
                for (int i = 0; i < count && index < Count; i++)
                {
                    RemoveAt(index);
                }
            }
        }
    }

    /// <summary>A tracker tied to the clock-skew tracker of its host monitor; formats window times.</summary>
    public class HostBinding
    {
        public HostBinding(HostLatencyTracker tracker, ClockSkewTracker clockSkew)
        {
            Tracker = tracker;
            ClockSkew = clockSkew;
        }

        public HostLatencyTracker Tracker { get; }

        public ClockSkewTracker ClockSkew { get; }

        /// <summary>A local time in the current culture: with its date when asked, with seconds when asked.</summary>
        public static object FormatTime(DateTime time, bool includeDate, bool withSeconds)
        {
            DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
            if (includeDate)
            {
                return time.ToString(format);
            }
            return time.ToString(withSeconds ? format.LongTimePattern : format.ShortTimePattern, format);
        }
    }

    /// <summary>
    /// The time span the trackers of a host monitor share: each range change reports its span here, so new
    /// trackers and the monitor know the span last shown.
    /// </summary>
    public class ClockSkewTracker
    {
        private long spanTicks;

        public TimeSpan Span => TimeSpan.FromTicks(System.Threading.Interlocked.Read(ref spanTicks));

        /// <summary>Records the span last shown.</summary>
        public void A(TimeSpan span)
        {
            System.Threading.Interlocked.Exchange(ref spanTicks, span.Ticks);
        }
    }

    public static class SeriesAggregator
    {
        /// <summary>The item with the largest key, or the default when there are none.</summary>
        public static T MaxBy<T, TKey>(IEnumerable<T> items, Func<T, TKey> key)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            T best = default(T);
            TKey bestKey = default(TKey);
            bool any = false;
            foreach (T item in items)
            {
                TKey k = key(item);
                if (!any || comparer.Compare(k, bestKey) > 0)
                {
                    best = item;
                    bestKey = k;
                    any = true;
                }
            }
            return best;
        }
    }

    public static class ListSearch
    {
        /// <summary>Binary search of a sorted list: the index of the value, or the complement of where it would go.</summary>
        public static int BinarySearch<T>(IList<T> list, T value)
        {
            Comparer<T> comparer = Comparer<T>.Default;
            int low = 0;
            int high = list.Count - 1;
            while (low <= high)
            {
                int mid = low + (high - low) / 2;
                int c = comparer.Compare(list[mid], value);
                if (c == 0)
                {
                    return mid;
                }
                if (c < 0)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid - 1;
                }
            }
            return ~low;
        }
    }
}
