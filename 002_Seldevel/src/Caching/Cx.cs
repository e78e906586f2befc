/*
 * Two concurrent maps nest caches: names map to per-host maps, which map host ids to sample
 * time-series caches and record creation time.
 */
using CacheEntries;

namespace Caching
{
    public class NamedCacheMap : System.Collections.Concurrent.ConcurrentDictionary<string, HostCache>
    {
        public NamedCacheMap() : base() { }
    }

    public class HostCache : System.Collections.Concurrent.ConcurrentDictionary<int, TimeSeriesCache<Sample>>
    {
        public System.DateTime CreatedUtc = System.DateTime.UtcNow;

        public HostCache() : base() { }
    }
}
