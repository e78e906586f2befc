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

        private readonly List<SummaryChangeType> changeOrder = new List<SummaryChangeType>();

        public void AddChange(SummaryChangeType change)
        {
            if (changes.Add(change))
            {
                changeOrder.Add(change);
            }
        }

        public bool HasChange(SummaryChangeType change) => changes.Contains(change);

        /// <summary>The entry the change concerns (the first, as the view model reports one per update).</summary>
        public ProxyConnection A() => hosts.Count > 0 ? hosts[0] : null;

        /// <summary>The kind of change (the first one added).</summary>
        public SummaryChangeType a()
        {
            foreach (var change in changeOrder)
            {
                return change;
            }
            return default(SummaryChangeType);
        }
    }
}
