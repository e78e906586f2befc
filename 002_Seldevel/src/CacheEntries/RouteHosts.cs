using System;
using System.Collections.Generic;
using System.Linq;
using HostEntry = Collector.HostEntry;

namespace CacheEntries
{
    /// <summary>
    /// The hosts of one route by hop number (TTL), starting at 1. Hops without an answer hold
    /// the empty host.
    /// </summary>
    public class RouteHosts : SortedList<ushort, Collector.HostEntry>
    {
        /// <summary>Tells whether the route is known to reach its target (set by TraceSession for candidates).</summary>
        public Func<bool> IsRouteComplete { get; set; }

        public RouteHosts()
        {
            IsRouteComplete = () => true;
        }

        public RouteHosts(IEnumerable<Collector.HostEntry> hosts) : this()
        {
            ushort hop = 1;
            foreach (Collector.HostEntry host in hosts)
            {
                Add(hop++, host);
            }
        }

        /// <summary>The hosts in hop order.</summary>
        public IEnumerable<Collector.HostEntry> GetHosts()
        {
            return Values;
        }

        public ushort LastHopNumber
        {
            get { return Count == 0 ? (ushort)0 : Keys[Count - 1]; }
        }

        public Collector.HostEntry LastHost
        {
            get { return Count == 0 ? null : Values[Count - 1]; }
        }

        /// <summary>Hosts that answered (not the empty host).</summary>
        public int ResponsiveHosts
        {
            get { return Values.Count(h => h != null && !h.IsEmpty()); }
        }

        public bool HasHostAtHop(ushort hop)
        {
            return ContainsKey(hop);
        }

        public bool TryGetHost(ushort hop, out Collector.HostEntry host)
        {
            return TryGetValue(hop, out host);
        }

        /// <summary>Puts a host at a hop; with replace false an existing host is kept.</summary>
        public void Set(ushort hop, Collector.HostEntry host, bool replace)
        {
            if (replace || !ContainsKey(hop))
            {
                this[hop] = host;
            }
        }

        /// <summary>A host is at one hop only: other hops holding it get the empty host.</summary>
        public void ReplaceHostsNotAtHopWithEmpty(Collector.HostEntry host, ushort hop, Collector.HostEntry emptyHost)
        {
            foreach (ushort other in Keys.ToList())
            {
                if (other != hop && ReferenceEquals(this[other], host))
                {
                    this[other] = emptyHost;
                }
            }
        }

        /// <summary>Drops every hop past the given one.</summary>
        public void ShortenToHop(ushort hop)
        {
            while (Count > 0 && Keys[Count - 1] > hop)
            {
                RemoveAt(Count - 1);
            }
        }

        /// <summary>Moves an answering host seen at more than one hop to its first hop.</summary>
        public void FixDuplicateOrdering()
        {
            var seen = new HashSet<Collector.HostEntry>();
            foreach (ushort hop in Keys.ToList())
            {
                Collector.HostEntry host = this[hop];
                if (host == null || host.IsEmpty())
                {
                    continue;
                }
                if (!seen.Add(host))
                {
                    Remove(hop);
                }
            }
        }

        public RouteHosts Copy()
        {
            var copy = new RouteHosts();
            foreach (KeyValuePair<ushort, Collector.HostEntry> hop in this)
            {
                copy.Add(hop.Key, hop.Value);
            }
            copy.IsRouteComplete = IsRouteComplete;
            return copy;
        }

        /// <summary>Same hosts at the same hops.</summary>
        public bool HasSameHosts(RouteHosts other)
        {
            if (other == null || other.Count != Count)
            {
                return false;
            }
            for (int i = 0; i < Count; i++)
            {
                if (Keys[i] != other.Keys[i] || !ReferenceEquals(Values[i], other.Values[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Same answering hosts at the same hops (empty hops ignored).</summary>
        public bool HasSameResponsiveHosts(RouteHosts other)
        {
            if (other == null)
            {
                return false;
            }
            var mine = this.Where(h => h.Value != null && !h.Value.IsEmpty()).ToList();
            var theirs = other.Where(h => h.Value != null && !h.Value.IsEmpty()).ToList();
            if (mine.Count != theirs.Count)
            {
                return false;
            }
            for (int i = 0; i < mine.Count; i++)
            {
                if (mine[i].Key != theirs[i].Key || !ReferenceEquals(mine[i].Value, theirs[i].Value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The other route fits this one: every answering host of the other is at the same hop here
        /// (hops empty in either are wildcards).
        /// </summary>
        public bool Matches(RouteHosts other)
        {
            if (other == null)
            {
                return false;
            }
            foreach (KeyValuePair<ushort, Collector.HostEntry> hop in other)
            {
                if (hop.Value == null || hop.Value.IsEmpty())
                {
                    continue;
                }
                if (!TryGetValue(hop.Key, out Collector.HostEntry mine))
                {
                    if (hop.Key > LastHopNumber)
                    {
                        return false;
                    }
                    continue;
                }
                if (mine == null || mine.IsEmpty())
                {
                    continue;
                }
                if (!ReferenceEquals(mine, hop.Value) && !(mine.IPAddress != null && mine.IPAddress.Equals(hop.Value.IPAddress)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the target (the last host of a complete route) sits at a different hop in the two routes.
        /// </summary>
        public bool TargetHostPositioningDiffersWith(RouteHosts other)
        {
            if (other == null)
            {
                return true;
            }
            bool mineComplete = IsRouteComplete == null || IsRouteComplete();
            bool theirsComplete = other.IsRouteComplete == null || other.IsRouteComplete();
            if (!mineComplete || !theirsComplete)
            {
                return false;
            }
            Collector.HostEntry target = LastHost;
            if (target == null)
            {
                return other.LastHost != null;
            }
            int theirHop = other.IndexOfValue(target);
            return theirHop >= 0 && other.Keys[theirHop] != LastHopNumber;
        }

        /// <summary>The host ids hop by hop (0 for a hop with no host).</summary>
        public int[] GetHostIDs()
        {
            var ids = new int[LastHopNumber];
            foreach (KeyValuePair<ushort, Collector.HostEntry> hop in this)
            {
                if (hop.Key > 0)
                {
                    ids[hop.Key - 1] = hop.Value?.HostID ?? 0;
                }
            }
            return ids;
        }
    }
}
