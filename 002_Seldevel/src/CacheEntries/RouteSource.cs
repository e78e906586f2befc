using System.Collections.Generic;
using System.Linq;

namespace CacheEntries
{
    /// <summary>
    /// The latencies of one sample, by hop number (1-based, the hop of the route's host).
    /// </summary>
    public class RouteSource : SortedList<ushort, float>
    {
        public RouteSource()
        {
        }

        public RouteSource(int capacity) : base(capacity)
        {
        }

        /// <summary>An empty latency list sized for the hops of the route.</summary>
        public static RouteSource Create(RouteHosts hosts)
        {
            return new RouteSource(hosts == null ? 0 : hosts.Count);
        }

        /// <summary>Sets the latency at a hop.</summary>
        public void A(ushort hop, float latency)
        {
            this[hop] = latency;
        }

        /// <summary>Drops the latencies of hops the route no longer has.</summary>
        public void a(RouteHosts hosts)
        {
            foreach (ushort hop in Keys.Where(h => !hosts.ContainsKey(h)).ToList())
            {
                Remove(hop);
            }
        }
    }
}
