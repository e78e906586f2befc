using System.Collections.Generic;

namespace CacheEntries
{
    /// <summary>DataCollection's DataCollector name for the registry's routes.</summary>
    public static class ItemRegistryCollectorNames
    {
        public static IReadOnlyList<RouteEntry> Entries(this ItemRegistry registry)
        {
            return registry.Items;
        }
    }
}
