using System;
using System.Collections.Generic;
using CacheEntries;
using Collector;
using Seldevel.Model;

namespace Seldevel.Controller
{
    /// <summary>
    /// What a Magneto collector received from the hub since its data was last announced: whether
    /// its route changed, its newest sample set, and the hosts that got data (with the time).
    /// </summary>
    public class CollectorBatch
    {
        public CollectorBatch(CollectorService collector)
        {
            Collector = collector;
        }

        public CollectorService Collector { get; }

        public bool hasRouteChange;

        public Sample mostRecentSampleSet;

        public readonly Dictionary<IHost, DateTime> hostsWithData = new Dictionary<IHost, DateTime>();
    }
}
