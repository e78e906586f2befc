using System;
using System.Net;
using CacheEntries;
using Events;
using Seldevel.Controller;
using Seldevel.Model;

namespace App.Common
{
    /// <summary>
    /// One hop (trace window) or one target (summary) of a grid: its host, its collector and the statistics of
    /// the time window shown. The application names it TraceRow. The setters return true when the value changed,
    /// so the monitors report only the rows that need redrawing.
    /// </summary>
    public partial class GridRow
    {
        private int hopNumber;
        private ushort statValue;
        private IHost host;
        private ICollector collector;
        private IRouteHostStat stat;
        private bool isTarget;
        private bool isIdle;
        private bool isHighlighted;
        private string label;
        private IPAddress targetAddress;
        private Reading previous;
        private Reading next;
        private float scale;
        private int sampleCount;
        private int lostCount;
        private float lossPercent = float.NaN;
        private float minLatency = float.NaN;
        private float maxLatency = float.NaN;
        private float averageLatency = float.NaN;
        private float lastLatency = float.NaN;
        private DateTime updatedAt;
        private string note;
        private string configurationName;
        private CollectorStatus? status;

        public GridRow(int hopNumber)
        {
            this.hopNumber = hopNumber;
        }

        /// <summary>Clears the statistics (a new row, or a row whose host changed).</summary>
        public void p()
        {
            stat = null;
            sampleCount = 0;
            lostCount = 0;
            lossPercent = float.NaN;
            minLatency = float.NaN;
            maxLatency = float.NaN;
            averageLatency = float.NaN;
            lastLatency = float.NaN;
            previous = null;
            next = null;
        }

        // host and collector

        public IHost A() => host;
        public IHost GetHost() => host;
        public IHost Host() => host;
        public IHost GetAddress() => host;

        public void A(ICollector value) => collector = value;
        public ICollector i() => collector;
        public ICollector Collector() => collector;
        public ICollector GetStatistics() => collector;

        /// <summary>The collector's status as last reported to the row, else asked of the collector.</summary>
        public CollectorStatus c()
        {
            if (status.HasValue)
            {
                return status.Value;
            }
            return collector != null ? collector.GetStatus() : CollectorStatus.Uninitialized;
        }

        public CollectorStatus GetStatus() => c();
        public void SetStatus(CollectorStatus value) => status = value;

        public string GetNote() => note;
        public void SetNote(string value) => note = value;

        public string GetConfigurationName() => configurationName;
        public void SetConfigurationName(string value) => configurationName = value;

        /// <summary>True while the row's collector is paused (the cell shows the sleep state).</summary>
        public bool M()
        {
            CollectorStatus status = c();
            return status == CollectorStatus.Paused || status == CollectorStatus.AdminPaused;
        }

        public int a() => hopNumber;
        public int GetHopNumber() => hopNumber;

        /// <summary>Sets the hop number, whether it is the target and its host.</summary>
        public bool A(ushort hop, bool target, IHost value)
        {
            bool changed = hop != hopNumber || target != isTarget || !ReferenceEquals(host, value);
            if (host != null && value != null && host.HostID != value.HostID)
            {
                p();
            }
            hopNumber = hop;
            isTarget = target;
            host = value;
            return changed;
        }

        public bool UpdateHost(ushort hop, bool target, IHost value) => A(hop, target, value);

        public ushort GetStatValue() => statValue;
        public void SetStatValue(ushort value) => statValue = value;

        /// <summary>Sets the label shown for the host (its name and alias); false when both are unchanged.</summary>
        public bool A(string hostName, string aliasName)
        {
            string value = string.IsNullOrEmpty(aliasName) ? hostName : aliasName;
            if (value == label)
            {
                return false;
            }
            label = value;
            return true;
        }

        public string GetLabel()
        {
            if (!string.IsNullOrEmpty(label))
            {
                return label;
            }
            return host?.PreferredName;
        }

        public string IpAddressText()
        {
            IPAddress address = host?.IPAddress ?? targetAddress;
            return address != null ? address.ToString() : string.Empty;
        }

        public void SetTargetAddress(IPAddress address) => targetAddress = address;
        public IPAddress GetTargetAddress() => targetAddress;

        // statistics

        /// <summary>Takes the statistics of the time window; true when any shown value changed.</summary>
        public bool a(IRouteHostStat value)
        {
            stat = value;
            if (value == null || value.StatDefs == null)
            {
                return false;
            }
            CacheEntries.HostInfo defs = value.StatDefs;
            int count = defs.GetSampleCountDef().GetValue(value, 0);
            int lost = defs.GetLostCountDef().GetValue(value, 0);
            float loss = defs.GetPacketLossDef().GetValue(value, float.NaN);
            float min = defs.GetMinDef().GetValue(value, float.NaN);
            float max = defs.GetMaxDef().GetValue(value, float.NaN);
            float avg = defs.GetAverageDef().GetValue(value, float.NaN);
            float last = defs.GetLastDef().GetValue(value, float.NaN);
            bool changed = count != sampleCount || lost != lostCount || !Same(loss, lossPercent) || !Same(min, minLatency)
                || !Same(max, maxLatency) || !Same(avg, averageLatency) || !Same(last, lastLatency);
            sampleCount = count;
            lostCount = lost;
            lossPercent = loss;
            minLatency = min;
            maxLatency = max;
            averageLatency = avg;
            lastLatency = last;
            if (changed)
            {
                updatedAt = DateTime.UtcNow;
            }
            return changed;
        }

        public bool UpdateStat(IRouteHostStat value) => a(value);

        public IRouteHostStat GetStat() => stat;

        /// <summary>The latencies of the nearest answering hops before and after this one.</summary>
        public bool A(Reading before, Reading after)
        {
            bool changed = !Reading.A(previous, before, global::a.Comparers.EL) || !Reading.A(next, after, global::a.Comparers.EL);
            previous = before;
            next = after;
            return changed;
        }

        /// <summary>The latency the whole grid is scaled to (the largest maximum).</summary>
        public bool a(float value)
        {
            if (Same(value, scale))
            {
                return false;
            }
            scale = value;
            return true;
        }

        public bool ApplyScale(float value) => a(value);

        public float GetScale() => maxLatency;

        /// <summary>True when no row of the grid has samples yet.</summary>
        public bool D(bool value)
        {
            if (value == isIdle)
            {
                return false;
            }
            isIdle = value;
            return true;
        }

        public bool D() => isIdle;

        /// <summary>True when the host matches the current selection (it is drawn highlighted).</summary>
        public bool d(bool value)
        {
            if (value == isHighlighted)
            {
                return false;
            }
            isHighlighted = value;
            return true;
        }

        public bool d() => isHighlighted;

        public bool IsTarget() => isTarget;

        public int g() => sampleCount;
        public int GetSampleCount() => sampleCount;
        public int H() => lostCount;
        public int h() => sampleCount - lostCount;
        public float o() => lossPercent;
        public float GetLossPercent() => lossPercent;
        public bool HasLoss() => lostCount > 0 || (!float.IsNaN(lossPercent) && lossPercent > 0f);
        public float F() => minLatency;
        public float GetMinLatency() => minLatency;
        public float f() => maxLatency;
        public float GetMaxLatency() => maxLatency;
        public float e() => averageLatency;
        public float GetAverageLatency() => averageLatency;
        public float GetLastLatency() => lastLatency;

        // the row indicator's values (GraphCell)

        public float MinValue => minLatency;
        public float MaxValue => maxLatency;
        public Reading ValueStart => previous;
        public Reading ValueEnd => next;
        public float Values => averageLatency;
        public float MaxValueRecorded => lastLatency;
        public float ValueHeldInInterval => scale;
        public bool IsLatest => isHighlighted;
        public bool Start => previous != null;
        public bool End => next != null;
        public float InProgress => lossPercent;
        public double Duration => updatedAt == default(DateTime) ? 0d : (updatedAt - DateTime.UnixEpoch).TotalMilliseconds;
        public int TimeValueMode => sampleCount;

        private static bool Same(float x, float y)
        {
            if (float.IsNaN(x) || float.IsNaN(y))
            {
                return float.IsNaN(x) && float.IsNaN(y);
            }
            return Math.Abs(x - y) < global::a.Comparers.EL;
        }
    }
}
