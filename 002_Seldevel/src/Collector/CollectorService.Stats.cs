using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CacheEntries;
using Seldevel.Model;

namespace Collector
{
    /// <summary>
    /// The statistics of a collector's hosts over a time range (hop count, graph scale, sample and
    /// lost counts, packet loss, min/max/average/current latency), computed from its samples and
    /// keyed by the statistic ids asked for; and the name of the sentinel it runs on.
    /// </summary>
    public partial class CollectorService
    {
        /// <summary>The latencies a host's graph scales to (the smallest one over its maximum is chosen).</summary>
        private static readonly float[] GraphScales = { 10f, 20f, 50f, 100f, 200f, 500f, 1000f, 2000f, 5000f, 10000f, 30000f };

        private string sentinelName;

        /// <summary>Sets the sentinel's name as the hub knows it.</summary>
        public void SetSentinelName(string name) => this.sentinelName = name;

        /// <summary>The name of the sentinel the collector runs on (its unique id while the hub gave no name).</summary>
        public string GetSentinelName() => string.IsNullOrEmpty(this.sentinelName) ? this.SentinelID : this.sentinelName;

        public Task<string> GetSentinelNameAsync() => Task.FromResult(this.GetSentinelName());

        public async Task<IRouteHostStats> GetTraceStatsAsync(DateTime startDatime, DateTime endDatime, int[] StatDefIDs, CancellationToken cancellationToken = default(CancellationToken))
        {
            Sample[] samples = await this.ReadStatSamplesAsync(startDatime, endDatime, cancellationToken);
            int[] routeHosts = RouteHostIds(samples);
            IRouteHostStat[] stats = routeHosts.Select(hostId => ComputeHostStat(hostId, samples, StatDefIDs)).ToArray();
            return new RouteHostStats(stats, routeHosts);
        }

        public async Task<IRouteHostStats> GetTraceStatsByHostIDsAsync(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs, CancellationToken cancellationToken = default(CancellationToken))
        {
            Sample[] samples = await this.ReadStatSamplesAsync(startDatime, endDatime, cancellationToken);
            IRouteHostStat[] stats = (hostIDs ?? new int[0]).Select(hostId => ComputeHostStat(hostId, samples, StatDefIDs)).ToArray();
            return new RouteHostStats(stats, RouteHostIds(samples));
        }

        private async Task<Sample[]> ReadStatSamplesAsync(DateTime start, DateTime end, CancellationToken token)
        {
            var range = new ExportOptions();
            range.SetStartTicks(start.Ticks);
            range.SetEndTicks(end.Ticks);
            IEnumerable<Sample> samples = await this.GetSamples(range, token, 0);
            return (samples ?? Enumerable.Empty<Sample>()).Where(s => s != null && s.Reference() != null).OrderBy(s => s.Time()).ToArray();
        }

        /// <summary>The host ids of the newest route in the samples, hop by hop.</summary>
        private static int[] RouteHostIds(Sample[] samples)
        {
            Sample last = samples.LastOrDefault();
            if (last == null)
            {
                return new int[0];
            }
            return last.Reference().GetHops().Values.Where(h => h != null).Select(h => h.HostID).ToArray();
        }

        private static RouteHostStat ComputeHostStat(int hostId, Sample[] samples, int[] statDefIds)
        {
            int count = 0;
            int lost = 0;
            int measured = 0;
            float min = float.NaN;
            float max = float.NaN;
            double sum = 0d;
            float current = float.NaN;
            ushort hopCount = 0;
            foreach (Sample sample in samples)
            {
                if (!sample.Reference().TryGetIndex(hostId, out ushort hop))
                {
                    continue;
                }
                hopCount = hop;
                if (!sample.Values().TryGetValue(hop, out float value) || FloatComparer.c(value))
                {
                    // the trace did not reach the hop (or passed it without an answer expected)
                    continue;
                }
                count++;
                if (FloatComparer.A(value))
                {
                    lost++;
                    current = float.NaN;
                    continue;
                }
                if (FloatComparer.C(value))
                {
                    continue;
                }
                measured++;
                sum += value;
                min = float.IsNaN(min) ? value : Math.Min(min, value);
                max = float.IsNaN(max) ? value : Math.Max(max, value);
                current = value;
            }

            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                [HostInfo.HopCountKey] = hopCount,
                [HostInfo.ScaleKey] = float.IsNaN(max) ? GraphScales[0] : GraphScales.FirstOrDefault(s => s >= max) is float scale && scale > 0f ? scale : max,
                [HostInfo.SampleCountKey] = count,
                [HostInfo.LostCountKey] = lost,
                [HostInfo.PacketLossKey] = count == 0 ? 0f : lost * 100f / count,
                [HostInfo.MinKey] = min,
                [HostInfo.MaxKey] = max,
                [HostInfo.AverageKey] = measured == 0 ? float.NaN : (float)(sum / measured),
                [HostInfo.LastKey] = current,
            };

            var stat = new RouteHostStat(hostId);
            IEnumerable<IHostStatDef> defs = statDefIds == null || statDefIds.Length == 0
                ? HostStatDef.CreateDefaults()
                : statDefIds.Select(HostStatDef.Find).Where(d => d != null);
            foreach (IHostStatDef def in defs)
            {
                if (values.TryGetValue(def.Name, out object value))
                {
                    stat.SetValue(def, value);
                }
            }
            return stat;
        }
    }
}
