using System.Collections.Generic;
using Seldevel.Controller;

namespace Seldevel.Model
{
    /// <summary>A collector the web services closed, with the summaries (web-encoded unique IDs) it was taken out of.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class RuntimeCollector
    {
        public RuntimeCollector(ICollector collector, List<string> summaryIDs)
        {
            Collector = collector;
            SummaryIDs = summaryIDs ?? new List<string>();
        }

        public ICollector Collector { get; }

        public List<string> SummaryIDs { get; }
    }
}
