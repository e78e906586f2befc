namespace CacheEntries
{
    /// <summary>DataCollection's DataCollector name for a route's id (0 until the registry hands one out).</summary>
    public static class RouteEntryCollectorNames
    {
        extension(RouteEntry route)
        {
            public long MeterID => route.Id;
        }
    }
}
