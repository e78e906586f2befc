using System;
using System.Collections.Generic;
using System.Globalization;
using App.Common;
using App.Strings;
using Seldevel.Licensing;
using Seldevel.Model;

namespace CacheEntries
{
    /// <summary>
    /// Builds the default columns of the trace and summary grids. A connection registers a callback (A(Action))
    /// that rebuilds its column sets; Reset calls them when the columns must change (custom columns, magneto).
    /// </summary>
    public static class ColumnDefsFactory
    {
        private static readonly object gate = new object();
        private static readonly List<Action> resetHandlers = new List<Action>();

        public static void A(Action resetColumnDefs)
        {
            if (resetColumnDefs == null)
            {
                return;
            }
            lock (gate)
            {
                if (!resetHandlers.Contains(resetColumnDefs))
                {
                    resetHandlers.Add(resetColumnDefs);
                }
            }
        }

        public static void Remove(Action resetColumnDefs)
        {
            lock (gate)
            {
                resetHandlers.Remove(resetColumnDefs);
            }
        }

        /// <summary>Has every registered owner rebuild its column sets.</summary>
        public static void Reset()
        {
            Action[] handlers;
            lock (gate)
            {
                handlers = resetHandlers.ToArray();
            }
            foreach (Action handler in handlers)
            {
                handler();
            }
        }

        public static RecordConfiguration A(GridType gridType, LicenseStatusMode mode, bool isMagnetoEnabled, IEnumerable<ColumnDef> customColumns)
        {
            var columns = new List<ColumnDef>();
            ColumnDef sortColumn;
            if (gridType == GridType.Summary)
            {
                sortColumn = new TruncatingColumnDef(StringTable.GetString74(), StringTable.GetString141(), ColumnAlignment.Left, 160d, (c, r) => r.GetLabel());
                columns.Add(new ButtonColumnDef(nameof(ButtonColumnDef), string.Empty, 22d));
                columns.Add(new StatusColumn(nameof(StatusColumn), string.Empty, 22d));
                columns.Add(sortColumn);
                columns.Add(new IpColumnDef(StringTable.GetString75(), StringTable.GetString75(), 120d));
            }
            else
            {
                sortColumn = new TextColumn(StringTable.GetString135(), StringTable.GetString135(), ColumnAlignment.Right, 36d, (c, r) => r.GetHopNumber().ToString(CultureInfo.CurrentCulture));
                columns.Add(sortColumn);
                columns.Add(new IpColumnDef(StringTable.GetString75(), StringTable.GetString75(), 120d));
                columns.Add(new TruncatingColumnDef(StringTable.GetString74(), StringTable.GetString141(), ColumnAlignment.Left, 160d, (c, r) => r.GetLabel()));
            }
            columns.Add(new TextColumn(StringTable.GetString136(), StringTable.GetString136(), ColumnAlignment.Right, 50d, (c, r) => r.GetSampleCount().ToString(CultureInfo.CurrentCulture)));
            columns.Add(new TextColumn(StringTable.GetString140(), StringTable.GetString140(), ColumnAlignment.Right, 50d, (c, r) => Latency(r.GetAverageLatency())));
            columns.Add(new TextColumn(StringTable.GetString138(), StringTable.GetString138(), ColumnAlignment.Right, 50d, (c, r) => Latency(r.GetMinLatency())));
            columns.Add(new TextColumn(StringTable.GetString139(), StringTable.GetString139(), ColumnAlignment.Right, 50d, (c, r) => Latency(r.GetMaxLatency())));
            columns.Add(new TextColumn(StringTable.GetString137(), StringTable.GetString137(), ColumnAlignment.Right, 50d, (c, r) => Latency(r.GetLossPercent())));
            if (customColumns != null)
            {
                columns.AddRange(customColumns);
            }
            columns.Add(new GraphColumnDef(nameof(GraphColumnDef), string.Empty, 200d));
            var set = new RecordConfiguration(gridType, columns);
            set.SetDefaultColumn(sortColumn);
            return set;
        }

        private static string Latency(float value)
        {
            return float.IsNaN(value) ? string.Empty : Math.Round(value).ToString(CultureInfo.CurrentCulture);
        }
    }
}
