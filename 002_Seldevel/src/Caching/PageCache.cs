using System;
using System.Collections.Generic;
using System.Linq;

namespace Caching
{
    /// <summary>
    /// The in-memory page of a collector's aggregation store (App.Networking.DataValidator's
    /// repository): aggregated entries in start-time order, plus the time of the newest sample
    /// reported to the store. Callers may lock on the instance; every member locks it too.
    /// </summary>
    public class PageCache
    {
        private readonly List<CacheEntry> entries = new List<CacheEntry>();

        /// <summary>The newest sample time reported (null while none was).</summary>
        public DateTime? LatestSampleTime { get; private set; }

        public int Count
        {
            get { lock (this) { return entries.Count; } }
        }

        public void Clear()
        {
            lock (this)
            {
                entries.Clear();
                LatestSampleTime = null;
            }
        }

        /// <summary>Adds entries; an entry for the same host and start replaces the one held.</summary>
        public void A(IEnumerable<CacheEntry> added)
        {
            if (added == null)
            {
                return;
            }
            lock (this)
            {
                foreach (CacheEntry entry in added)
                {
                    Add(entry);
                }
            }
        }

        public void Add(CacheEntry entry)
        {
            if (entry == null)
            {
                return;
            }
            lock (this)
            {
                int index = entries.FindIndex(e => e.HostID == entry.HostID && e.StartTime == entry.StartTime);
                if (index >= 0)
                {
                    entries[index] = entry;
                    return;
                }
                int position = entries.Count;
                while (position > 0 && entries[position - 1].StartTime > entry.StartTime)
                {
                    position--;
                }
                entries.Insert(position, entry);
            }
        }

        /// <summary>Whether the store holds any entry.</summary>
        public bool D()
        {
            lock (this)
            {
                return entries.Count > 0;
            }
        }

        /// <summary>The newest entry (null when empty).</summary>
        public CacheEntry d()
        {
            lock (this)
            {
                return entries.Count == 0 ? null : entries[entries.Count - 1];
            }
        }

        /// <summary>The oldest entry (null when empty).</summary>
        public CacheEntry GetFirstEntry()
        {
            lock (this)
            {
                return entries.Count == 0 ? null : entries[0];
            }
        }

        /// <summary>The entries overlapping [start, end), oldest first.</summary>
        public IList<CacheEntry> FindEntriesInRange(DateTime start, DateTime end)
        {
            lock (this)
            {
                return entries.Where(e => e.Overlaps(start, end)).ToList();
            }
        }

        /// <summary>Drops the entries that end at or before <paramref name="time"/>.</summary>
        public void RemoveBefore(DateTime time)
        {
            lock (this)
            {
                entries.RemoveAll(e => e.EndTime <= time);
            }
        }

        /// <summary>Notes that a sample taken at <paramref name="time"/> arrived.</summary>
        public void ReportSampleTime(DateTime time)
        {
            lock (this)
            {
                if (LatestSampleTime == null || time > LatestSampleTime.Value)
                {
                    LatestSampleTime = time;
                }
            }
        }
    }
}
