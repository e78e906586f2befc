using System;
using System.Collections.Generic;
using CacheEntries;

namespace Seldevel.Controller
{
    /// <summary>
    /// What a batch of hub messages changed for one collector: whether its route changed, its
    /// newest sample, and the newest sample time of each host that got data.
    /// </summary>
    public class CollectorBatch
    {
        public bool hasRouteChange;

        public Sample mostRecentSampleSet;

        public Dictionary<Collector.HostEntry, DateTime> hostsWithData = new Dictionary<Collector.HostEntry, DateTime>();
    }
}
