/*
 * The session-statistics and summary-history grids the helper service's connection builds
 * (ServerConnection2.ConnectAsync): their default columns, the columns added to every grid and the
 * grids' column sets.
 */
global using MetricColumnDef = Seldevel.ColumnDefJs;
global using MetricColumn = Seldevel.ColumnDefJs;
using System;
using System.Collections.Generic;
using System.Linq;
using CacheEntries;
using Seldevel;
using Seldevel.Common;
using Seldevel.Licensing;
using Seldevel.Model;

namespace AppShell
{
    public partial class AppDelegate
    {
        private static RecordConfiguration statisticsGrid;
        private static RecordConfiguration historyGrid;
        private static readonly GlobalColumnList globalColumns = new GlobalColumnList();

        /// <summary>The columns of the session statistics grid.</summary>
        public static RecordConfiguration StatisticsView() => statisticsGrid;

        /// <summary>The columns of the session summary history grid.</summary>
        public static RecordConfiguration HistoryView() => historyGrid;

        private static void SetStatisticsGrid(RecordConfiguration grid) => statisticsGrid = grid;

        private static void SetHistoryGrid(RecordConfiguration grid) => historyGrid = grid;

        /// <summary>The columns added to every grid (the licensed packages' metric columns and the user's property columns).</summary>
        public static GlobalColumnList GlobalColumns() => globalColumns;

        /// <summary>Whether the grids show the cloud connection's columns (as the in-process launch builds them).</summary>
        public bool GetNetworkConnectionType() => AgentEnabledFlag;

        /// <summary>The default columns and grids, as the engine's column factory builds them.</summary>
        private static class ColumnDefaults
        {
            /// <summary>The columns added to the grids' default ones.</summary>
            public static IReadOnlyList<UserColumnDef> DefaultColumns => UserDataManager.TypeDefaultColumns;

            /// <summary>A grid's columns, bound to the engine's statistic definitions.</summary>
            public static RecordConfiguration CreateGrid(GridType gridType, LicenseStatusMode mode, bool isMagnetoEnabled, IEnumerable<ColumnDef> customColumns)
            {
                var grid = ColumnDefsFactory.A(gridType, mode, isMagnetoEnabled, customColumns);
                grid.CUA = PrimaryHolder2;
                return grid;
            }
        }

        /// <summary>A column showing a host's custom value under the column's name, or a default text when it has none.</summary>
        public class PropertyColumn : CustomValueColumnDef
        {
            public PropertyColumn(string name, string defaultText)
                : base(name)
            {
                DefaultText = defaultText ?? string.Empty;
            }

            public string DefaultText { get; }

            public override string GetDisplayText(App.Common.GridRow row)
            {
                var text = base.GetDisplayText(row);
                return string.IsNullOrEmpty(text) ? DefaultText : text;
            }
        }

        /// <summary>The collector a new session's windows share (CreateCollectorAsync): which summary windows show it.</summary>
        private sealed class CollectorFilter
        {
            public Seldevel.Controller.ICollector collector;

            /// <summary>Whether the window shows the collector's session.</summary>
            public bool Matches(GraphWidgets.ISummaryWindow window)
            {
                if (collector == null || window?.ViewModel == null)
                    return false;
                Seldevel.Controller.ICollector shown = null;
                return ((Sessions.MonitorContext)window.ViewModel).TryMatchSession(collector.SessionID, ref shown);
            }
        }

        /// <summary>The columns added to every grid, one per name.</summary>
        public class GlobalColumnList : List<ColumnDef>
        {
            /// <summary>Adds a column (shown or hidden), in place of one of the same name.</summary>
            public void Insert(ColumnDef column, bool visible = true)
            {
                if (column == null)
                    throw new ArgumentNullException(nameof(column));
                column.Visible = visible;
                int index = FindIndex(c => string.Equals(c.Name, column.Name, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                    this[index] = column;
                else
                    Add(column);
            }
        }
    }
}
