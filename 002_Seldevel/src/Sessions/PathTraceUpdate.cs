using System.Collections.Generic;
using Seldevel.Model;

namespace Sessions
{
    /// <summary>What changed in a summary: the kinds of change and the entries they concern.</summary>
    public class PathTraceUpdate
    {
        private readonly List<ProxyConnection> hosts = new List<ProxyConnection>();
        private readonly HashSet<SummaryChangeType> changes = new HashSet<SummaryChangeType>();

        public IReadOnlyList<ProxyConnection> Hosts => hosts;

        public IReadOnlyCollection<SummaryChangeType> Changes => changes;

        public void AddHost(ProxyConnection host)
        {
            if (host != null && !hosts.Contains(host))
            {
                hosts.Add(host);
            }
        }

        public void AddChange(SummaryChangeType change) => changes.Add(change);

        public bool HasChange(SummaryChangeType change) => changes.Contains(change);
    }
}
