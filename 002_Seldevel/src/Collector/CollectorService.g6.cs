using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Collector
{
    public partial class CollectorService
    {
        /// <summary>
        /// The hub reports the collector's own host (id 1) at an address it does not have yet: the target host takes
        /// the new address, and keeps the given alias (the project's DNS-safe name) when it has none.
        /// </summary>
        public async Task AddNewHostAddrToAliasAsync(IPAddress address, string alias)
        {
            HostEntry host = this.hosts.GetHostByHostID(1) ?? this.hosts.TargetHost;
            if (host == null || address == null || host.A(address))
            {
                return;
            }
            await this.hosts.SetIPAddressAsync(host, address);
            if (string.IsNullOrEmpty(host.AliasName) && !string.IsNullOrEmpty(alias))
            {
                await this.hosts.SetAliasNameAsync(host, alias);
            }
        }

        /// <summary>
        /// The custom column values of each host, in the order of the ids given, as a JSON object of key/value pairs
        /// (what a trace file stores per host and TraceFileReader reads back); null for a host without values.
        /// </summary>
        public List<string> GetCustomColumnValues(IEnumerable<int> hostIds)
        {
            var result = new List<string>();
            foreach (int hostId in hostIds)
            {
                Dictionary<string, string> values = null;
                Dictionary<string, string> labels = this.hosts.GetHostByHostID(hostId)?.CustomLabels;
                if (labels != null && labels.Count > 0)
                {
                    values = new Dictionary<string, string>(labels);
                }
                lock (this.customValues)
                {
                    if (this.customValues.TryGetValue(hostId, out var set) && set.Count > 0)
                    {
                        values = values ?? new Dictionary<string, string>();
                        foreach (var pair in set)
                        {
                            values[pair.Key] = pair.Value;
                        }
                    }
                }
                result.Add(values == null ? null : JsonConvert.SerializeObject(values));
            }
            return result;
        }
    }
}
