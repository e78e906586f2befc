using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CacheEntries;
using Callbacks;
using CoreGraphics;
using Foundation;
using GraphWidgets;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.ViewModel;
using TraceWindows;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The hop grid of a trace window (and the target grid of a summary window): one table column per visible
    /// column definition, one Callbacks.GridRow per row item, and a round-trip row below the rows. It tells its
    /// owner of selection, double clicks, sort requests and row count changes.
    /// </summary>
    public class TraceGridTableView : NSTableView
    {
        public delegate void RowSelectionChangedDelegate(IEnumerable<TraceRow> rows);

        public delegate void SortRequestDelegate(ColumnDef column, bool ascending);

        public delegate bool IsTargetHostDelegate(IHost host);

        private readonly GridType gridType;
        private readonly DisplaySettings displaySettings;
        private readonly ColumnSet columns;
        private readonly GridRowView roundTripRow;
        private float maxLatency;

        public List<GridRow> Rows { get; } = new List<GridRow>();

        public event RowSelectionChangedDelegate RowSelectionChanged;

        public event Action<TraceRow> RowDoubleClicked;

        public event Action<TraceRow> OpenTargetWindowRequest;

        public event Action RowCountChanged;

        public event SortRequestDelegate SortRequest;

        /// <summary>Tells whether a host is the trace's target (its row is the target row).</summary>
        public IsTargetHostDelegate IsTargetHost { get; set; }

        /// <summary>The trace's target host.</summary>
        public Func<IHost> GetTargetHost { get; set; }

        public TraceGridTableView(GridType gridType, DisplaySettings displaySettings, ColumnSet columns, ColumnSet roundTripColumns)
            : base(new CGRect(0, 0, 600, 300))
        {
            this.gridType = gridType;
            this.displaySettings = displaySettings;
            this.columns = columns ?? new ColumnSet(gridType, Array.Empty<ColumnDef>());
            AllowsMultipleSelection = true;
            UsesAlternatingRowBackgroundColors = false;
            ColumnAutoresizingStyle = NSTableViewColumnAutoresizingStyle.Uniform;
            foreach (var def in this.columns)
            {
                var column = new NSTableColumn(def.Name)
                {
                    Title = def.Caption ?? string.Empty,
                    Width = (nfloat)def.Width,
                    Hidden = !def.Visible,
                    SortDescriptorPrototype = new NSSortDescriptor(def.Name, true)
                };
                AddColumn(column);
            }
            if (roundTripColumns != null && roundTripColumns.Count > 0)
            {
                roundTripRow = new GridRowView(gridType, displaySettings, roundTripColumns, i => i, row => -1);
            }
            Source = new DelegatingTableSource(ViewForItem, tv => Rows.Count, RowHeightAt, (tv, row) => true, RowViewAt, SortChanged, OnSelectionDidChange, () => { });
            DoubleClick += OnDoubleClick;
        }

        #region Table source

        private NSView ViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (row < 0 || row >= Rows.Count)
                return null;
            int column = Array.IndexOf(TableColumns(), tableColumn);
            return column < 0 ? null : Rows[(int)row].ViewAtColumn(column);
        }

        private nfloat RowHeightAt(NSTableView tableView, nint row)
        {
            if (row < 0 || row >= Rows.Count)
                return RowHeight;
            return Rows[(int)row].RowHeight();
        }

        private NSTableRowView RowViewAt(NSTableView tableView, nint row)
        {
            return row < 0 || row >= Rows.Count ? null : Rows[(int)row];
        }

        /// <summary>The grid row's cell index for a table column (the columns are made in definition order).</summary>
        private int MapColumn(int tableColumn)
        {
            var tableColumns = TableColumns();
            if (tableColumn < 0 || tableColumn >= tableColumns.Length)
                return tableColumn;
            var def = columns.FindColumn(tableColumns[tableColumn].Identifier);
            int index = def == null ? -1 : columns.IndexOf(def);
            return index < 0 ? tableColumn : index;
        }

        private int RowOrder(GridRow row) => Rows.IndexOf(row);

        private void SortChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
        {
            var descriptor = SortDescriptors.FirstOrDefault();
            if (descriptor == null)
                return;
            var def = columns.FindColumn(descriptor.Key);
            if (def == null)
                return;
            if (SortRequest != null)
            {
                SortRequest(def, descriptor.Ascending);
                return;
            }
            // No owner sorts for the grid: it orders its own rows by the column.
            var selectedRows = GetRowSelectionDict();
            var ordered = Rows.Where(r => r.RowItem() != null).ToList();
            ordered.Sort((x, y) => def.Compare(x.RowItem(), y.RowItem()));
            if (!descriptor.Ascending)
                ordered.Reverse();
            ordered.AddRange(Rows.Where(r => r.RowItem() == null));
            Rows.Clear();
            Rows.AddRange(ordered);
            ReloadData();
            RestoreSelection(selectedRows);
        }

        private void OnSelectionDidChange()
        {
            RowSelectionChanged?.Invoke(GetSelectedRows());
        }

        private void OnDoubleClick(object sender, EventArgs e)
        {
            nint row = ClickedRow >= 0 ? ClickedRow : SelectedRow;
            if (row < 0 || row >= Rows.Count)
                return;
            var item = Rows[(int)row].RowItem();
            if (item == null)
                return;
            RowDoubleClicked?.Invoke(item);
            OpenTargetWindowRequest?.Invoke(item);
        }

        #endregion

        #region Rows

        /// <summary>Adds a row for the item, scaled to the grid's latency maximum, and shows it.</summary>
        public GridRow AddRow(TraceRow item, float scale)
        {
            var row = CreateRow();
            Rows.Add(row);
            maxLatency = scale;
            item?.ApplyScale(scale);
            row.RefreshCells(item);
            ReloadData();
            RowCountChanged?.Invoke();
            return row;
        }

        public void RemoveRow(TraceRow item)
        {
            var row = Rows.FirstOrDefault(r => r.RowItem() == item);
            if (row == null)
                return;
            Rows.Remove(row);
            ReloadData();
            RowCountChanged?.Invoke();
        }

        /// <summary>
        /// Applies a batch of changed rows: the grid takes the row count given, and each changed row (by index)
        /// shows its item; the scale is the latency maximum the rows are drawn against.
        /// </summary>
        public void UpdateRows(int rowCount, Dictionary<int, TraceRow> changed, float scale)
        {
            bool countChanged = false;
            while (Rows.Count < rowCount)
            {
                Rows.Add(CreateRow());
                countChanged = true;
            }
            while (rowCount >= 0 && Rows.Count > rowCount)
            {
                Rows.RemoveAt(Rows.Count - 1);
                countChanged = true;
            }
            bool scaleChanged = Math.Abs(scale - maxLatency) > float.Epsilon;
            maxLatency = scale;
            if (changed != null)
            {
                foreach (var pair in changed)
                {
                    if (pair.Key < 0)
                        continue;
                    while (Rows.Count <= pair.Key)
                    {
                        Rows.Add(CreateRow());
                        countChanged = true;
                    }
                    pair.Value?.ApplyScale(scale);
                    Rows[pair.Key].RefreshCells(pair.Value);
                }
            }
            if (scaleChanged)
                UpdateMaxLatency(scale);
            if (countChanged)
            {
                var selectedRows = GetRowSelectionDict();
                ReloadData();
                RestoreSelection(selectedRows);
                RowCountChanged?.Invoke();
            }
        }

        /// <summary>Every row is drawn against a new latency maximum.</summary>
        public void UpdateMaxLatency(float scale)
        {
            maxLatency = scale;
            foreach (var row in Rows)
            {
                var item = row.RowItem();
                if (item == null)
                    continue;
                item.ApplyScale(scale);
                row.RefreshCells(item);
            }
        }

        /// <summary>Empties the grid (a new trace starts).</summary>
        public void Reset()
        {
            Rows.Clear();
            maxLatency = 0;
            roundTripRow?.RefreshCells(null);
            ReloadData();
            RowCountChanged?.Invoke();
        }

        private GridRow CreateRow()
        {
            return new GridRow(gridType, displaySettings, columns, MapColumn, RowOrder);
        }

        /// <summary>The latency cells' backgrounds follow the display settings' latency colours.</summary>
        public void RedrawLatencyCellBackgrounds()
        {
            foreach (var row in Rows)
            {
                var cell = row.PrimaryCellAccessor();
                if (cell != null)
                    cell.NeedsDisplay = true;
                row.NeedsDisplay = true;
            }
            NeedsDisplay = true;
        }

        /// <summary>The row below the hop rows that shows the round trip (trace) or the totals (summary).</summary>
        public GridRowView GetRoundTripRow() => roundTripRow;

        /// <summary>The row of the trace's target host.</summary>
        public GridRow GetTargetHostRow()
        {
            var target = GetTargetHost?.Invoke();
            return Rows.LastOrDefault(r =>
            {
                var item = r.RowItem();
                if (item?.Host() == null)
                    return false;
                if (IsTargetHost != null)
                    return IsTargetHost(item.Host());
                return item.IsTarget() || (target != null && item.Host().HostID == target.HostID);
            });
        }

        #endregion

        #region Selection

        public List<TraceRow> GetTraceGraphRows()
            => Rows.Select(r => r.RowItem()).Where(i => i != null).ToList();

        public List<TraceRow> GetTraceGraphRowsNonEmpty()
            => GetTraceGraphRows().Where(i => i.Host() != null && !i.Host().IsEmpty()).ToList();

        private IEnumerable<GridRow> SelectedGridRows()
        {
            foreach (var index in SelectedRows.ToArray())
            {
                if (index >= 0 && (int)index < Rows.Count)
                    yield return Rows[(int)index];
            }
        }

        public List<TraceRow> GetSelectedRows()
            => SelectedGridRows().Select(r => r.RowItem()).Where(i => i != null).ToList();

        public List<TraceRow> GetSelectedRowsNonEmpty()
            => GetSelectedRows().Where(i => i.Host() != null && !i.Host().IsEmpty()).ToList();

        /// <summary>The selected grid rows (what the row menus act on).</summary>
        public IReadOnlyList<GridRow> GetSelectedTableRows() => SelectedGridRows().ToList();

        public Dictionary<GridRow, bool> GetRowSelectionDict()
            => SelectedGridRows().Distinct().ToDictionary(r => r, r => true);

        private void RestoreSelection(Dictionary<GridRow, bool> selectedRows)
        {
            var indexes = new List<nint>();
            for (int i = 0; i < Rows.Count; i++)
            {
                if (selectedRows.ContainsKey(Rows[i]))
                    indexes.Add(i);
            }
            if (indexes.Count > 0)
                SelectRows(NSIndexSet.FromArray(indexes.ToArray()), false);
        }

        /// <summary>The menu shown on a right click on a row.</summary>
        public void SetRowContextMenu(TraceMenuBase menu)
        {
            Menu = menu?.MainMenu;
        }

        #endregion

        #region Column layout

        public ColumnStateSet GetColumnDisplayStates()
        {
            var states = new ColumnStateSet();
            var tableColumns = TableColumns();
            for (int i = 0; i < tableColumns.Length; i++)
            {
                states.Add(new ColumnDisplayState
                {
                    ColDefName = tableColumns[i].Identifier,
                    Index = i,
                    Width = tableColumns[i].Width,
                    Hidden = tableColumns[i].Hidden
                });
            }
            return states;
        }

        public void ApplyColumnDisplayStates(ColumnStateSet states)
        {
            if (states == null)
                return;
            foreach (var state in states.OrderBy(s => s.Index))
            {
                var column = FindTableColumn(state.ColDefName);
                if (column == null)
                    continue;
                if (state.Width > 0)
                    column.Width = (nfloat)state.Width;
                column.Hidden = state.Hidden;
                nint current = FindColumn(state.ColDefName);
                if (state.Index >= 0 && state.Index < ColumnCount && current != state.Index)
                    MoveColumn(current, state.Index);
            }
            ReloadData();
        }

        #endregion
    }
}
