using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CacheEntries;
using Seldevel.Model;

namespace App.Networking
{
    // Route look-ups as the hub ingest (Seldevel.Controller.MagHubService) makes them: a route
    // the profile doesn't hold is fetched from the session's store (FindRecord), and the ids the
    // session handed out that way are kept per session for diagnostics.
    public partial interface ICollectorOptions
    {
        private static readonly ConditionalWeakTable<ICollectorOptions, SortedSet<long>> fetchedRouteIds = new ConditionalWeakTable<ICollectorOptions, SortedSet<long>>();

        /// <summary>Reads the route with id <paramref name="routeId"/> from the session's store (null when unknown).</summary>
        async Task<RouteEntry> FetchRouteAsync(Profiler profiler, Hosts hosts, long routeId)
        {
            RouteEntry route = await FindRecord(profiler, hosts, routeId);
            if (route != null)
            {
                SortedSet<long> ids = fetchedRouteIds.GetValue(this, _ => new SortedSet<long>());
                lock (ids)
                {
                    ids.Add(routeId);
                }
            }
            return route;
        }

        /// <summary>The route ids fetched from this session so far, comma separated.</summary>
        string KnownRouteIds()
        {
            if (!fetchedRouteIds.TryGetValue(this, out SortedSet<long> ids))
            {
                return string.Empty;
            }
            lock (ids)
            {
                return string.Join(",", ids.Select(id => id.ToString()));
            }
        }
    }
}
