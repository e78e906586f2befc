using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CacheEntries;
using Events2;
using HostEntry = Collector.HostEntry;

namespace Seldevel.Model
{
    /// <summary>
    /// The hosts of one trace by id: the target host, the hops met on its routes, and the empty
    /// host that stands for a hop that did not answer. Ids start at 1; the empty host has 0.
    /// A temporary instance in short-data-load mode serves one load from storage: it knows one
    /// target and makes a bare host for any other id it is asked for, raising no events.
    /// </summary>
    public class Hosts
    {
        private readonly object sync = new object();
        private readonly Dictionary<int, HostEntry> hostsById = new Dictionary<int, HostEntry>();
        private readonly DnsResolver defaultResolver;
        private int lastHostId = 1;
        private long lastUpdateNumber;
        private HostEntry targetHost;

        public event HostNameChangedHandler HostNameChangedAsync;
        public event HostUpdateHandler HostCreatedAsync;
        public event HostUpdateHandler HostUpdatedAsync;

        public Hosts(DnsResolver resolver)
        {
            defaultResolver = resolver;
            EmptyHost = new HostEntry(0, string.Empty, IPAddress.None, (string)null);
        }

        /// <summary>The host every unanswered hop refers to.</summary>
        public HostEntry EmptyHost { get; }

        public HostEntry TargetHost
        {
            get { return targetHost; }
        }

        /// <summary>A temporary host set made to load one host's samples from storage.</summary>
        public bool IsTemporaryForShortDataLoad { get; set; }

        /// <summary>Grows with every host added or changed (the sync state compares it).</summary>
        public long LastUpdateNumber
        {
            get { return Interlocked.Read(ref lastUpdateNumber); }
        }

        public int Count
        {
            get { lock (sync) { return hostsById.Count; } }
        }

        public IEnumerable<HostEntry> GetHosts()
        {
            return GetHostsCopy();
        }

        public List<HostEntry> GetHostsCopy()
        {
            lock (sync)
            {
                return hostsById.Values.OrderBy(h => h.HostID).ToList();
            }
        }

        public void SetTargetHost(HostEntry host)
        {
            lock (sync)
            {
                if (host != null && host.HostID > 0 && !hostsById.ContainsKey(host.HostID))
                {
                    hostsById[host.HostID] = host;
                    lastHostId = Math.Max(lastHostId, host.HostID);
                }
                targetHost = host;
            }
        }

        public void SetTargetHostForShortDataLoad(HostEntry host)
        {
            IsTemporaryForShortDataLoad = true;
            SetTargetHost(host);
        }

        public HostEntry GetHostByHostID(int hostID)
        {
            if (hostID == 0)
            {
                return EmptyHost;
            }
            lock (sync)
            {
                if (hostsById.TryGetValue(hostID, out HostEntry host))
                {
                    return host;
                }
                if (!IsTemporaryForShortDataLoad)
                {
                    return null;
                }
                host = new HostEntry(hostID, string.Empty, IPAddress.None, (string)null);
                hostsById[hostID] = host;
                return host;
            }
        }

        /// <summary>Adds a host that comes with its id (from a file, the store or the hub).</summary>
        public void AddHostWithKnownID(HostEntry host)
        {
            if (host == null || host.HostID <= 0)
            {
                throw new ArgumentException(nameof(host));
            }
            lock (sync)
            {
                hostsById[host.HostID] = host;
                if (host.HostID > lastHostId)
                {
                    lastHostId = host.HostID;
                }
            }
            Interlocked.Increment(ref lastUpdateNumber);
        }

        /// <summary>
        /// The host with this address (and name, when one is given): one of the candidates first,
        /// then a known host, else a new host with the next id, whose name is then looked up.
        /// </summary>
        public async Task<HostEntry> GetOrAddHostAsync(DnsResolver resolver, string hostName, IPAddress address, string dnsName, List<HostEntry> candidates)
        {
            address = address ?? IPAddress.None;
            HostEntry found = candidates?.FirstOrDefault(h => h != null && h.A(address) && NameFits(h, hostName));
            if (found != null)
            {
                return found;
            }

            HostEntry created;
            long updateNumber;
            lock (sync)
            {
                found = hostsById.Values.FirstOrDefault(h => h.A(address) && NameFits(h, hostName));
                if (found != null)
                {
                    return found;
                }
                created = new HostEntry(++lastHostId, hostName, address, string.IsNullOrEmpty(dnsName) ? null : dnsName);
                hostsById[created.HostID] = created;
                updateNumber = Interlocked.Increment(ref lastUpdateNumber);
            }

            if (!IsTemporaryForShortDataLoad)
            {
                HostUpdateHandler handler = HostCreatedAsync;
                if (handler != null)
                {
                    await handler(created, updateNumber);
                }
                if (!created.IsEmpty() && string.IsNullOrEmpty(hostName))
                {
                    BeginResolveDnsName(resolver ?? defaultResolver, created);
                }
            }
            return created;
        }

        private static bool NameFits(HostEntry host, string hostName)
        {
            return string.IsNullOrEmpty(hostName) || string.Equals(host.HostName, hostName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Looks the host's name up by reverse DNS in the background.</summary>
        public void BeginResolveDnsName(DnsResolver resolver, HostEntry host)
        {
            if (resolver == null || host == null || host.IsEmpty())
            {
                return;
            }
            Task.Run(async () =>
            {
                string[] names;
                try
                {
                    names = await resolver.ReverseLookupAsync(host.IPAddress, true);
                }
                catch (SocketException)
                {
                    return;
                }
                string name = names?.FirstOrDefault(n => !string.IsNullOrEmpty(n));
                if (name != null)
                {
                    await SetDnsHostNameAsync(host, name);
                }
            });
        }

        public async Task SetDnsHostNameAsync(HostEntry host, string name)
        {
            if (host == null || host.DnsName == name)
            {
                return;
            }
            host.DnsName = name;
            if (string.IsNullOrEmpty(host.HostName))
            {
                host.HostName = name;
            }
            await RaiseUpdatedAsync(host);
            HostNameChangedHandler handler = HostNameChangedAsync;
            if (handler != null && !IsTemporaryForShortDataLoad)
            {
                await handler(new Collector.HostNameResolutionArgs(host));
            }
        }

        public async Task SetAliasNameAsync(HostEntry host, string alias)
        {
            if (host == null || host.AliasName == alias)
            {
                return;
            }
            host.AliasName = alias;
            await RaiseUpdatedAsync(host);
        }

        public async Task SetIPAddressAsync(HostEntry host, IPAddress address)
        {
            if (host == null || (host.IPAddress != null && host.IPAddress.Equals(address)))
            {
                return;
            }
            host.IPAddress = address;
            await RaiseUpdatedAsync(host);
        }

        private async Task RaiseUpdatedAsync(HostEntry host)
        {
            long updateNumber = Interlocked.Increment(ref lastUpdateNumber);
            HostUpdateHandler handler = HostUpdatedAsync;
            if (handler != null && !IsTemporaryForShortDataLoad)
            {
                await handler(host, updateNumber);
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                hostsById.Clear();
                targetHost = null;
                lastHostId = 1;
            }
        }
    }
}
