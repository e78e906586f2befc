using System.Collections.Generic;
using Seldevel.Model;

namespace Builders
{
    /// <summary>The statistic definitions the web grid asks the engine for, in column order.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ColumnOrdering : CacheEntries.HostInfo
    {
        public ColumnOrdering(IEnumerable<IHostStatDef> statDefs) : base(statDefs)
        {
        }

        /// <summary>The ids of the statistics included: what a stats request names.</summary>
        public int[] IncludedIndices() => GetStatIds();
    }
}
