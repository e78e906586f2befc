using System;
using System.Collections.Generic;
using CacheEntries;
using Seldevel.Collectors;

namespace Seldevel.Model
{
    /// <summary>
    /// A statistic the collectors compute for a host over a time range (see
    /// Collector.CollectorService.GetTraceStatsByHostIDsAsync), registered with the ping server when
    /// it starts (<see cref="CreateDefaults"/>).
    /// </summary>
    public class HostStatDef : IHostStatDef
    {
        private readonly Func<IReadOnlyCollection<ISessionCollector>, bool> autoCollect;

        public HostStatDef(int statTypeId, string name, string displayName, StatCategory category, bool autoCollect = true)
        {
            StatTypeID = statTypeId;
            Name = name;
            DisplayName = displayName ?? name;
            StatCategory = category;
            this.autoCollect = _ => autoCollect;
        }

        public int StatTypeID { get; }

        public string Name { get; }

        public string DisplayName { get; }

        public StatCategory StatCategory { get; }

        public Func<IReadOnlyCollection<ISessionCollector>, bool> GetAutoCollectDesireChecker() => autoCollect;

        /// <summary>
        /// The statistics the engine computes, by the keys the grids read them with (HostInfo). The
        /// packet loss and the average latency carry in their headings the words the device
        /// selection of the ping server looks for (PingServerService.SelectDeviceAsync).
        /// </summary>
        public static IHostStatDef[] CreateDefaults()
        {
            return (IHostStatDef[])Defaults.Clone();
        }

        /// <summary>The definition with the id (null when the engine has none).</summary>
        public static IHostStatDef Find(int statTypeId)
        {
            return Array.Find(Defaults, d => d.StatTypeID == statTypeId);
        }

        private static readonly IHostStatDef[] Defaults = new IHostStatDef[]
            {
                new HostStatDef(1, HostInfo.HopCountKey, HostInfo.HopCountKey, StatCategory.Count),
                new HostStatDef(2, HostInfo.ScaleKey, HostInfo.ScaleKey, StatCategory.NumericQuality),
                new HostStatDef(3, HostInfo.SampleCountKey, HostInfo.SampleCountKey, StatCategory.Count),
                new HostStatDef(4, HostInfo.LostCountKey, HostInfo.LostCountKey, StatCategory.Count),
                new HostStatDef(5, HostInfo.PacketLossKey, "Packet Loss", StatCategory.NumericQuality),
                new HostStatDef(6, HostInfo.MinKey, HostInfo.MinKey, StatCategory.NumericQuality),
                new HostStatDef(7, HostInfo.MaxKey, HostInfo.MaxKey, StatCategory.NumericQuality),
                new HostStatDef(8, HostInfo.AverageKey, "Latency", StatCategory.NumericQuality),
                new HostStatDef(9, HostInfo.LastKey, HostInfo.LastKey, StatCategory.NumericQuality),
            };
    }
}
