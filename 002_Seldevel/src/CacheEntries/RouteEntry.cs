using System.Collections.Generic;
using System.Linq;
using HostEntry = Collector.HostEntry;

namespace CacheEntries
{
    /// <summary>
    /// One route: its hosts by hop (TTL), its id in the ItemRegistry, and how many samples refer to it.
    /// </summary>
    public partial class RouteEntry
    {
        private long id;
        private long hostId;
        private RouteHosts hosts;

        public event ItemChangedHandler ItemChanged;

        public RouteEntry()
        {
            hosts = new RouteHosts();
        }

        public RouteEntry(Collector.HostEntry[] hosts)
        {
            this.hosts = new RouteHosts(hosts ?? new Collector.HostEntry[0]);
        }

        public long Id
        {
            get { return id; }
            set
            {
                if (id == value)
                {
                    return;
                }
                long oldId = id;
                id = value;
                ItemChanged?.Invoke(this, oldId, hostId);
            }
        }

        /// <summary>The id the route has in the store it was loaded from or saved to (0 when none).</summary>
        public long HostId
        {
            get { return hostId; }
            set
            {
                if (hostId == value)
                {
                    return;
                }
                long oldHostId = hostId;
                hostId = value;
                ItemChanged?.Invoke(this, id, oldHostId);
            }
        }

        /// <summary>Registered in an ItemRegistry: its host list no longer changes.</summary>
        public bool IsActive { get; set; }

        /// <summary>Samples that refer to this route.</summary>
        public int ReferenceCount { get; set; }

        public RouteHosts Hosts
        {
            get { return hosts; }
        }

        /// <summary>Hops numbered 1..n without a gap, so a sample's latencies line up with them by position.</summary>
        public bool IsSequential
        {
            get { return hosts.Count == 0 || hosts.LastHopNumber == hosts.Count; }
        }

        /// <summary>The hop at which the host with this id sits.</summary>
        public bool TryGetIndex(int hostID, out ushort hop)
        {
            foreach (KeyValuePair<ushort, Collector.HostEntry> entry in hosts)
            {
                if (entry.Value != null && entry.Value.HostID == hostID)
                {
                    hop = entry.Key;
                    return true;
                }
            }
            hop = 0;
            return false;
        }

        /// <summary>A new, unregistered route with a copy of the other route's hosts.</summary>
        public static RouteEntry A(RouteEntry other)
        {
            var copy = new RouteEntry();
            if (other != null)
            {
                copy.hosts = other.hosts.Copy();
            }
            return copy;
        }

        /// <summary>A new, unregistered route with the given hosts.</summary>
        public static RouteEntry A(RouteHosts hosts)
        {
            var copy = new RouteEntry();
            if (hosts != null)
            {
                copy.hosts = hosts.Copy();
            }
            return copy;
        }

        public bool A(int hostID, out ushort hop)
        {
            return TryGetIndex(hostID, out hop);
        }

        public long a()
        {
            return Id;
        }

        public bool c()
        {
            return IsActive;
        }

        public RouteHosts C()
        {
            return hosts;
        }

        /// <summary>The route's hosts by hop (the name the collector's reports use).</summary>
        public RouteHosts HostSet()
        {
            return hosts;
        }

        /// <summary>The route's hops, as (hop, host) pairs.</summary>
        public RouteHosts GetHosts()
        {
            return hosts;
        }

        public RouteHosts Hops()
        {
            return hosts;
        }

        public RouteHosts GetHops()
        {
            return hosts;
        }

        public RouteHosts GetRouteHosts()
        {
            return hosts;
        }

        // The storage's view of the route (005 calls the route a CacheItem).

        /// <summary>The kind code stored with the route.</summary>
        public int Kind { get; set; }

        /// <summary>The route's hosts have been read from the store.</summary>
        public bool IsLoaded { get; set; }

        /// <summary>How often loading the route from the store failed (0 when it never did).</summary>
        public long FailureCount { get; set; }

        public void SetId(long value) { Id = value; }
        public long GetId() { return Id; }
        public void SetDbId(long value) { HostId = value; }
        public long GetDbId() { return HostId; }
        public void SetType(int value) { Kind = value; }
        public void SetKind(int value) { Kind = value; }
        public void SetLoaded(bool value) { IsLoaded = value; }
        public void SetFailureCount(long value) { FailureCount = value; }

        /// <summary>No host is known for the route yet (its hops are still to be read).</summary>
        public bool HasNoHosts() { return hosts.Count == 0; }

        /// <summary>The route's id (the key its samples are stored under).</summary>
        public long A() { return Id; }

        public override string ToString()
        {
            return string.Join(",", hosts.Select(h => h.Key + ":" + h.Value?.HostID));
        }
    }
}
