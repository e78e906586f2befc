using System;
using System.Collections.Generic;

namespace CacheEntries
{
    /// <summary>
    /// The names DataCollection's DataCollector uses for the map: the values and keys in key order,
    /// and the room kept in the backing arrays (which the collector trims after dropping old entries).
    /// </summary>
    public partial class ProbeMap<K, V>
    {
        public IList<V> List()
        {
            return Values;
        }

        public IList<K> Intervals()
        {
            return Keys;
        }

        /// <summary>Number of entries the backing arrays hold before they grow.</summary>
        public int AggregatedUntilDate
        {
            get { return keys.Length; }
        }

        /// <summary>Resizes the backing arrays to hold <paramref name="capacity"/> entries (never fewer than are stored).</summary>
        public void SetAggregatedUntil(int capacity)
        {
            if (capacity < size)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity));
            }
            if (capacity == keys.Length)
            {
                return;
            }
            Array.Resize(ref keys, capacity);
            Array.Resize(ref values, capacity);
            version++;
        }
    }
}
