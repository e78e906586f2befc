using System.Collections.Generic;
using System.Linq;
using HostEntry = Collector.HostEntry;

namespace Seldevel.Model
{
    /// <summary>Look-ups of a host set by the store's row id and by lists of host ids (the database importer).</summary>
    public static class HostsLookups
    {
        /// <summary>The host with this row id in the store, or null.</summary>
        public static HostEntry GetByDbID(this Hosts hosts, long dbId)
        {
            return hosts.GetHostsCopy().FirstOrDefault(h => h.DbId == dbId);
        }

        /// <summary>The known hosts with these ids, each once, in the order first met; unknown ids are skipped.</summary>
        public static List<HostEntry> GetHostsByHostIDs(this Hosts hosts, IEnumerable<int> hostIDs)
        {
            var result = new List<HostEntry>();
            if (hostIDs == null)
            {
                return result;
            }
            foreach (int hostID in hostIDs.Distinct())
            {
                HostEntry host = hosts.GetHostByHostID(hostID);
                if (host != null && !result.Contains(host))
                {
                    result.Add(host);
                }
            }
            return result;
        }
    }
}
