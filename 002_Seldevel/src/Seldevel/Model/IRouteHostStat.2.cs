using CacheEntries;

namespace Seldevel.Model
{
    /// <summary>
    /// The other half of the stats contract (service_model_part.cs holds the typed getters): the statistics of
    /// one host over a time range, and the definitions its values are read with.
    /// </summary>
    public partial interface IRouteHostStat
    {
        /// <summary>The host the values belong to.</summary>
        int HostID { get; }

        /// <summary>The values as a blob (the web interface passes them on unread).</summary>
        byte[] StatValues { get; }

        /// <summary>The definitions the values were asked for with (set by IRouteHostStats.SetStatDefs).</summary>
        HostInfo StatDefs { get; }

        /// <summary>The value of one statistic; null when it was not computed.</summary>
        object this[IHostStatDef statDef] { get; }
    }

    /// <summary>The statistics of the hosts of a route over a time range.</summary>
    public partial interface IRouteHostStats
    {
        /// <summary>One entry per host asked for.</summary>
        IRouteHostStat[] Stats { get; }

        /// <summary>The host ids of the route in the range, hop by hop (null when the stats are not of a route).</summary>
        int[] RouteHosts { get; set; }
    }
}
