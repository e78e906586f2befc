using System;
using System.Collections.Generic;
using System.Linq;
using CacheEntries;

namespace Seldevel.Model
{
    /// <summary>The statistics of one host over a time range, keyed by statistic id (IHostStatDef.StatTypeID).</summary>
    public class RouteHostStat : IRouteHostStat
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public RouteHostStat(int hostId)
        {
            HostID = hostId;
        }

        public int HostID { get; }

        public HostInfo StatDefs { get; set; }

        /// <summary>The values as a blob: for each statistic its id (int) and its value (double), little-endian.</summary>
        public byte[] StatValues
        {
            get
            {
                lock (values)
                {
                    using (var stream = new System.IO.MemoryStream())
                    using (var writer = new System.IO.BinaryWriter(stream))
                    {
                        foreach (KeyValuePair<int, object> value in values)
                        {
                            writer.Write(value.Key);
                            writer.Write(value.Value is IConvertible ? Convert.ToDouble(value.Value, System.Globalization.CultureInfo.InvariantCulture) : double.NaN);
                        }
                        writer.Flush();
                        return stream.ToArray();
                    }
                }
            }
        }

        public object this[IHostStatDef statDef]
        {
            get
            {
                if (statDef == null)
                {
                    return null;
                }
                lock (values)
                {
                    return values.TryGetValue(statDef.StatTypeID, out object value) ? value : null;
                }
            }
        }

        public T GetValue<T>(StatColumn<T> columnType, T defaultValue = default(T))
        {
            return columnType?.Definition == null ? defaultValue : GetValue(columnType.Definition, defaultValue);
        }

        public T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T))
        {
            object value = this[columnType];
            if (value == null)
            {
                return defaultValue;
            }
            if (value is T typed)
            {
                return typed;
            }
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(StatColumn<T> columnType, T value)
        {
            if (columnType?.Definition != null)
            {
                SetValue(columnType.Definition, value);
            }
        }

        public void SetValue(IHostStatDef columnType, object value)
        {
            if (columnType == null)
            {
                return;
            }
            lock (values)
            {
                values[columnType.StatTypeID] = value;
            }
        }

        /// <summary>Sets a value by statistic id.</summary>
        public void SetValue(int statTypeId, object value)
        {
            lock (values)
            {
                values[statTypeId] = value;
            }
        }

        public void ClearStats()
        {
            lock (values)
            {
                values.Clear();
            }
        }
    }

    /// <summary>The statistics of the hosts of a route over a time range.</summary>
    public class RouteHostStats : IRouteHostStats
    {
        public RouteHostStats(IRouteHostStat[] stats, int[] routeHosts)
        {
            Stats = stats ?? new IRouteHostStat[0];
            RouteHosts = routeHosts;
        }

        public IRouteHostStat[] Stats { get; }

        public int[] RouteHosts { get; set; }

        public void SetStatDefs(HostInfo statDefs)
        {
            foreach (RouteHostStat stat in Stats.OfType<RouteHostStat>())
            {
                stat.StatDefs = statDefs;
            }
        }
    }
}
