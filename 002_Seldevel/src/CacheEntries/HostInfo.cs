using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;

namespace CacheEntries
{
    /// <summary>
    /// The statistic definitions the engine computes (IPingServer.GetAllHostStatDefs), as a grid reads its rows'
    /// statistics with them: the ids a stats request asks for, a definition by its key, and the typed columns of
    /// the statistics the grids and graphs show themselves (hop count, graph scale, counts and latencies).
    /// The application calls it HostStatListViewModel.
    /// </summary>
    public class HostInfo
    {
        // the keys (IHostStatDef.Name) of the statistics the grids read themselves
        public const string HopCountKey = "HopCount";
        public const string ScaleKey = "Scale";
        public const string SampleCountKey = "Samples";
        public const string LostCountKey = "Lost";
        public const string PacketLossKey = "PacketLoss";
        public const string MinKey = "Min";
        public const string MaxKey = "Max";
        public const string AverageKey = "Avg";
        public const string LastKey = "Cur";

        private readonly IHostStatDef[] defs;
        private readonly Dictionary<string, ColumnDef> columns = new Dictionary<string, ColumnDef>(StringComparer.OrdinalIgnoreCase);

        public HostInfo(IEnumerable<IHostStatDef> statDefs)
        {
            defs = (statDefs ?? Enumerable.Empty<IHostStatDef>()).Where(d => d != null).ToArray();
        }

        public IReadOnlyList<IHostStatDef> Defs => defs;

        /// <summary>The ids of all the definitions: what a stats request asks for.</summary>
        public int[] GetStatIds() => defs.Select(d => d.StatTypeID).ToArray();

        public int[] j() => GetStatIds();

        /// <summary>The definition with the key (or, failing that, the heading) given; null when none has it.</summary>
        public IHostStatDef GetStatDefByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            return defs.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? defs.FirstOrDefault(d => string.Equals(d.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }

        public IHostStatDef GetStatDefByID(int statTypeId) => defs.FirstOrDefault(d => d.StatTypeID == statTypeId);

        /// <summary>The number of hops to the host.</summary>
        public StatColumn<ushort> GetHopCountDef() => Column<ushort>(HopCountKey);

        /// <summary>The latency the host's graph is scaled to.</summary>
        public StatColumn<float> GetScaleDef() => Column<float>(ScaleKey);

        public StatColumn<int> GetSampleCountDef() => Column<int>(SampleCountKey);

        public StatColumn<int> GetLostCountDef() => Column<int>(LostCountKey);

        public StatColumn<float> GetPacketLossDef() => Column<float>(PacketLossKey);

        public StatColumn<float> GetMinDef() => Column<float>(MinKey);

        public StatColumn<float> GetMaxDef() => Column<float>(MaxKey);

        public StatColumn<float> GetAverageDef() => Column<float>(AverageKey);

        public StatColumn<float> GetLastDef() => Column<float>(LastKey);

        /// <summary>The samples sent to the host in the range (answered or lost).</summary>
        public double TotalPacketCount(IRouteHostStat stats)
        {
            return stats == null ? 0d : GetSampleCountDef().GetValue(stats, 0);
        }

        /// <summary>The typed column of a statistic, made once per key; its definition is null when the engine has none.</summary>
        private StatColumn<T> Column<T>(string key)
        {
            lock (columns)
            {
                if (columns.TryGetValue(key, out ColumnDef column) && column is StatColumn<T> typed)
                {
                    return typed;
                }
                IHostStatDef def = GetStatDefByName(key);
                typed = new StatColumn<T>(def, key, def?.DisplayName ?? string.Empty, ColumnAlignment.Right, 50d);
                columns[key] = typed;
                return typed;
            }
        }
    }
}
