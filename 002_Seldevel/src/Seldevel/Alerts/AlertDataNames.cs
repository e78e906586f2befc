using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CacheEntries;

namespace Seldevel.Alerts
{
    /// <summary>
    /// The names the alert conditions use for a collector's session data: the profiler as the
    /// session's data context (its lock, its samples by time, its routes), a route's hops by TTL.
    /// </summary>
    public static class AlertDataNames
    {
        /// <summary>Holds the session data exclusively until disposed (the profiler's lock).</summary>
        public static Task<IDisposable> BeginTransactionAsync(this Profiler profiler, params object[] args)
        {
            return profiler.EnterAsync(nameof(BeginTransactionAsync), args);
        }

        /// <summary>The samples by the time they were created; each refers to its route.</summary>
        public static SampleSeries GetRouteCreationMap(this Profiler profiler)
        {
            return profiler.Timestamps;
        }

        /// <summary>The routes of the session, by id.</summary>
        public static ItemRegistry GetRouteStorage(this Profiler profiler)
        {
            return profiler.Options;
        }

        /// <summary>The registered route of this id, or null.</summary>
        public static RouteEntry TryGetDevice(this ItemRegistry registry, long id)
        {
            return registry.FindById(id);
        }

        public static long Id(this RouteEntry route)
        {
            return route.Id;
        }

        public static long GetID(this RouteEntry route)
        {
            return route.Id;
        }

        /// <summary>The route's hosts as (TTL, host) pairs, nearest hop first.</summary>
        public static IList<KeyValuePair<ushort, global::Collector.HostEntry>> GetIpByTTLList(this RouteEntry route)
        {
            return route.Hosts.ToList();
        }

        /// <summary>The route's hosts by hop.</summary>
        public static RouteHosts ToRoute(this RouteEntry route)
        {
            return route.Hosts;
        }
    }
}
