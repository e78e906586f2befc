namespace CacheEntries
{
    public partial class RouteEntry
    {
        /// <summary>The id a route is stored and paged by (RecordStore merges the pages of its databases on it).</summary>
        public long GetSampleId() { return Id; }

        /// <summary>The order routes are handed out in: by id, as the pages after a given id are read.</summary>
        public long GetSampleKey() { return Id; }
    }
}
