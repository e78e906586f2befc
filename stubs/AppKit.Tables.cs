// Stand-in for macOS AppKit (the host, not available here): table views and menus.
// NSTableView.ReloadData asks the data source (or source) for the row count and the delegate (or source)
// for each row's row view and cell views, as AppKit does for the rows it shows (here: all rows); selection
// asks ShouldSelectRow and posts SelectionDidChange; a header click changes the sort descriptors and tells
// the data source. A menu item's activation raises Activated and sends its action.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSSortDescriptor : NSObject
    {
        public NSSortDescriptor(string key, bool ascending)
        {
            Key = key;
            Ascending = ascending;
        }

        public NSSortDescriptor(string key, bool ascending, Selector selector) : this(key, ascending)
        {
            Selector = selector;
        }

        public string Key { get; }
        public bool Ascending { get; }
        public Selector Selector { get; }

        public NSSortDescriptor ReversedSortDescriptor => new NSSortDescriptor(Key, !Ascending, Selector);
    }

    public class NSTableColumn : NSObject
    {
        public NSTableColumn()
        {
        }

        public NSTableColumn(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; set; }
        public NSTableView TableView { get; internal set; }
        public nfloat Width { get; set; } = 100;
        public nfloat MinWidth { get; set; } = 10;
        public nfloat MaxWidth { get; set; } = 100000;
        public bool Hidden { get; set; }
        public bool Editable { get; set; } = true;
        public NSTableColumnResizing ResizingMask { get; set; } = NSTableColumnResizing.Autoresizing | NSTableColumnResizing.UserResizingMask;
        public NSSortDescriptor SortDescriptorPrototype { get; set; }
        public NSTableHeaderCell HeaderCell { get; set; } = new NSTableHeaderCell();
        public NSCell DataCell { get; set; } = new NSTextFieldCell();
        public string HeaderToolTip { get; set; }

        public string Title
        {
            get => HeaderCell.StringValue;
            set => HeaderCell.StringValue = value;
        }

        public void SizeToFit() { }
    }

    public class NSTableHeaderView : NSView
    {
        public NSTableHeaderView()
        {
        }

        public NSTableHeaderView(CGRect frameRect) : base(frameRect)
        {
        }

        public NSTableView TableView { get; set; }
    }

    public enum NSBackgroundStyle : long
    {
        Normal = 0,
        Emphasized = 1,
        Raised = 2,
        Lowered = 3,
    }

    public class NSTableRowView : NSView
    {
        private readonly List<NSView> columnViews = new List<NSView>();

        public NSTableRowView()
        {
        }

        public NSTableRowView(CGRect frameRect) : base(frameRect)
        {
        }

        public NSTableRowView(IntPtr handle) : base(handle)
        {
        }

        public virtual bool Selected { get; set; }
        public bool Emphasized { get; set; }
        public bool GroupRowStyle { get; set; }
        public NSColor BackgroundColor { get; set; }
        public NSBackgroundStyle InteriorBackgroundStyle => Selected && Emphasized ? NSBackgroundStyle.Emphasized : NSBackgroundStyle.Normal;
        public NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
        public nint NumberOfColumns => columnViews.Count;

        public virtual void DrawBackground(CGRect dirtyRect) { }
        public virtual void DrawSelection(CGRect dirtyRect) { }
        public virtual void DrawSeparator(CGRect dirtyRect) { }

        public virtual NSView ViewAtColumn(nint column) => column >= 0 && column < columnViews.Count ? columnViews[(int)column] : null;

        internal void SetColumnViews(IEnumerable<NSView> views)
        {
            foreach (var v in columnViews)
                v?.RemoveFromSuperview();
            columnViews.Clear();
            foreach (var v in views)
            {
                columnViews.Add(v);
                if (v != null)
                    AddSubview(v);
            }
        }

        internal void SetColumnView(int column, NSView view)
        {
            while (columnViews.Count <= column)
                columnViews.Add(null);
            columnViews[column]?.RemoveFromSuperview();
            columnViews[column] = view;
            if (view != null)
                AddSubview(view);
        }

        internal NSView StoredColumnView(int column) => column < columnViews.Count ? columnViews[column] : null;
    }

    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) => 0;
        public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
        public virtual void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row) { }
        public virtual void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors) { }
        public virtual bool WriteRows(NSTableView tableView, NSIndexSet rowIndexes, NSPasteboard pboard) => false;
        public virtual NSDragOperation ValidateDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation) => NSDragOperation.None;
        public virtual bool AcceptDrop(NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation) => false;
    }

    public enum NSTableViewDropOperation : ulong
    {
        On = 0,
        Above = 1,
    }

    public class NSTableViewDelegate : NSObject
    {
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
        public virtual NSTableRowView CoreGetRowView(NSTableView tableView, nint row) => GetRowView(tableView, row);
        public virtual NSTableRowView GetRowView(NSTableView tableView, nint row) => null;
        public virtual nfloat GetRowHeight(NSTableView tableView, nint row) => tableView.RowHeight;
        public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;
        public virtual bool IsGroupRow(NSTableView tableView, nint row) => false;
        public virtual void SelectionDidChange(NSNotification notification) { }
        public virtual void SelectionIsChanging(NSNotification notification) { }
        public virtual void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row) { }
        public virtual void DidRemoveRowView(NSTableView tableView, NSTableRowView rowView, nint row) { }
        public virtual void DidClickTableColumn(NSTableView tableView, NSTableColumn tableColumn) { }
        public virtual void MouseDownInHeaderOfTableColumn(NSTableView tableView, NSTableColumn tableColumn) { }
        public virtual void ColumnDidResize(NSNotification notification) { }
        public virtual void ColumnDidMove(NSNotification notification) { }
        public virtual bool ShouldEditTableColumn(NSTableView tableView, NSTableColumn tableColumn, nint row) => false;
        public virtual NSIndexSet GetSelectionIndexes(NSTableView tableView, NSIndexSet proposedSelectionIndexes) => proposedSelectionIndexes;
    }

    // Both roles in one object.
    public class NSTableViewSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) => 0;
        public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
        public virtual void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row) { }
        public virtual void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors) { }
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
        public virtual NSTableRowView GetRowView(NSTableView tableView, nint row) => null;
        public virtual nfloat GetRowHeight(NSTableView tableView, nint row) => tableView.RowHeight;
        public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;
        public virtual bool IsGroupRow(NSTableView tableView, nint row) => false;
        public virtual void SelectionDidChange(NSNotification notification) { }
        public virtual void SelectionIsChanging(NSNotification notification) { }
        public virtual void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row) { }
        public virtual void DidRemoveRowView(NSTableView tableView, NSTableRowView rowView, nint row) { }
        public virtual void DidClickTableColumn(NSTableView tableView, NSTableColumn tableColumn) { }
        public virtual void MouseDownInHeaderOfTableColumn(NSTableView tableView, NSTableColumn tableColumn) { }
        public virtual void ColumnDidResize(NSNotification notification) { }
        public virtual bool ShouldEditTableColumn(NSTableView tableView, NSTableColumn tableColumn, nint row) => false;
    }

    public class NSTableView : NSControl
    {
        private readonly List<NSTableColumn> columns = new List<NSTableColumn>();
        private readonly List<NSTableRowView> rows = new List<NSTableRowView>();
        private readonly Dictionary<string, Stack<NSView>> reusable = new Dictionary<string, Stack<NSView>>();
        private readonly SortedSet<nint> selected = new SortedSet<nint>();
        private NSSortDescriptor[] sortDescriptors = Array.Empty<NSSortDescriptor>();
        private nint rowCount;
        private NSTableViewSource source;
        private NSTableViewDataSource dataSource;
        private NSTableViewDelegate tableDelegate;

        public NSTableView()
        {
            HeaderView = new NSTableHeaderView { TableView = this };
        }

        public NSTableView(CGRect frameRect) : base(frameRect)
        {
            HeaderView = new NSTableHeaderView { TableView = this };
        }

        public NSTableView(IntPtr handle) : base(handle)
        {
            HeaderView = new NSTableHeaderView { TableView = this };
        }

        public NSTableViewSource Source
        {
            get => source;
            set
            {
                source = value;
                dataSource = null;
                tableDelegate = null;
            }
        }

        public NSTableViewDataSource DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                source = null;
            }
        }

        public NSTableViewDelegate Delegate
        {
            get => tableDelegate;
            set
            {
                tableDelegate = value;
                source = null;
            }
        }

        public NSTableHeaderView HeaderView { get; set; }
        public NSView CornerView { get; set; }
        public nfloat RowHeight { get; set; } = 17;
        public bool UsesAutomaticRowHeights { get; set; }
        public CGSize IntercellSpacing { get; set; } = new CGSize(3, 2);
        public bool UsesAlternatingRowBackgroundColors { get; set; }
        public NSTableViewGridStyle GridStyleMask { get; set; }
        public NSColor GridColor { get; set; }
        public NSColor BackgroundColor { get; set; }
        public NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
        public NSTableViewColumnAutoresizingStyle ColumnAutoresizingStyle { get; set; } = NSTableViewColumnAutoresizingStyle.LastColumnOnly;
        public bool AllowsMultipleSelection { get; set; }
        public bool AllowsEmptySelection { get; set; } = true;
        public bool AllowsColumnSelection { get; set; }
        public bool AllowsColumnReordering { get; set; } = true;
        public bool AllowsColumnResizing { get; set; } = true;
        public bool AllowsTypeSelect { get; set; } = true;
        public bool FloatsGroupRows { get; set; }
        public string AutosaveName { get; set; }
        public bool AutosaveTableColumns { get; set; }
        public Selector DoubleAction { get; set; }
        public event EventHandler DoubleClick;
        public nint ClickedRow { get; private set; } = -1;
        public nint ClickedColumn { get; private set; } = -1;
        public nint EditedRow => -1;
        public nint EditedColumn => -1;

        public nint RowCount => rowCount;
        public nint ColumnCount => columns.Count;

        public NSTableColumn[] TableColumns() => columns.ToArray();

        public void AddColumn(NSTableColumn tableColumn)
        {
            columns.Add(tableColumn);
            tableColumn.TableView = this;
        }

        public void RemoveColumn(NSTableColumn tableColumn)
        {
            var i = columns.IndexOf(tableColumn);
            if (i < 0)
                return;
            columns.RemoveAt(i);
            tableColumn.TableView = null;
        }

        public void MoveColumn(nint oldIndex, nint newIndex)
        {
            var c = columns[(int)oldIndex];
            columns.RemoveAt((int)oldIndex);
            columns.Insert((int)newIndex, c);
        }

        public nint FindColumn(NSString identifier) => columns.FindIndex(c => c.Identifier == identifier?.ToString());

        public nint FindColumn(string identifier) => columns.FindIndex(c => c.Identifier == identifier);

        public NSTableColumn FindTableColumn(NSString identifier) => columns.FirstOrDefault(c => c.Identifier == identifier?.ToString());

        public NSTableColumn FindTableColumn(string identifier) => columns.FirstOrDefault(c => c.Identifier == identifier);

        public void SizeLastColumnToFit() { }

        public void SizeToFit() { }

        public NSSortDescriptor[] SortDescriptors
        {
            get => sortDescriptors;
            set
            {
                var old = sortDescriptors;
                sortDescriptors = value ?? Array.Empty<NSSortDescriptor>();
                if (source != null)
                    source.SortDescriptorsChanged(this, old);
                else
                    dataSource?.SortDescriptorsChanged(this, old);
            }
        }

        public NSTableColumn HighlightedTableColumn { get; set; }

        // The user clicks a column's header: the delegate hears of it, then the column's sort prototype
        // becomes the first sort descriptor (reversed when it already was).
        public void ClickColumnHeader(NSTableColumn column)
        {
            if (source != null)
            {
                source.MouseDownInHeaderOfTableColumn(this, column);
                source.DidClickTableColumn(this, column);
            }
            else
            {
                tableDelegate?.MouseDownInHeaderOfTableColumn(this, column);
                tableDelegate?.DidClickTableColumn(this, column);
            }
            var proto = column.SortDescriptorPrototype;
            if (proto == null)
                return;
            var first = sortDescriptors.FirstOrDefault();
            var next = first != null && first.Key == proto.Key ? first.ReversedSortDescriptor : proto;
            SortDescriptors = new[] { next }.Concat(sortDescriptors.Where(d => d.Key != proto.Key)).ToArray();
        }

        private nint AskRowCount()
        {
            if (source != null)
                return source.GetRowCount(this);
            return dataSource?.GetRowCount(this) ?? 0;
        }

        private NSView AskView(NSTableColumn column, nint row)
        {
            if (source != null)
                return source.GetViewForItem(this, column, row);
            return tableDelegate?.GetViewForItem(this, column, row);
        }

        private NSTableRowView AskRowView(nint row)
        {
            if (source != null)
                return source.GetRowView(this, row);
            return tableDelegate?.GetRowView(this, row);
        }

        private nfloat AskRowHeight(nint row)
        {
            if (source != null)
                return source.GetRowHeight(this, row);
            return tableDelegate?.GetRowHeight(this, row) ?? RowHeight;
        }

        private bool AskShouldSelect(nint row)
        {
            if (source != null)
                return source.ShouldSelectRow(this, row);
            return tableDelegate?.ShouldSelectRow(this, row) ?? true;
        }

        // Asks for the row count and builds every row again; selection beyond the new count is dropped.
        public virtual void ReloadData()
        {
            foreach (var r in rows)
                Recycle(r);
            rows.Clear();
            rowCount = (nint)Math.Max(0, (long)AskRowCount());
            nfloat y = 0;
            for (nint i = 0; i < rowCount; i++)
            {
                var rowView = BuildRow(i, y);
                rows.Add(rowView);
                y += rowView.Frame.Height + IntercellSpacing.Height;
            }
            var dropped = selected.Where(r => r >= rowCount).ToArray();
            foreach (var r in dropped)
                selected.Remove(r);
            ApplySelection();
            SetFrameSize(new CGSize(Frame.Width, y));
            if (dropped.Length > 0)
                PostSelectionDidChange();
        }

        // Builds again the cells of the given rows and columns (all columns when columnIndexes is empty).
        public void ReloadData(NSIndexSet rowIndexes, NSIndexSet columnIndexes)
        {
            foreach (var r in rowIndexes)
            {
                var row = (nint)r;
                if (row < 0 || row >= rows.Count)
                    continue;
                var rowView = rows[(int)row];
                var cols = columnIndexes == null || columnIndexes.Count == 0 ? Enumerable.Range(0, columns.Count) : columnIndexes.Select(c => (int)c);
                foreach (var c in cols)
                {
                    if (c >= columns.Count)
                        continue;
                    var old = rowView.StoredColumnView(c);
                    if (old != null)
                        Recycle(old);
                    rowView.SetColumnView(c, AskView(columns[c], row));
                }
            }
        }

        private NSTableRowView BuildRow(nint row, nfloat y)
        {
            var height = AskRowHeight(row);
            var rowView = AskRowView(row) ?? new NSTableRowView();
            rowView.Frame = new CGRect(0, y, Frame.Width, height);
            var views = new List<NSView>();
            nfloat x = 0;
            foreach (var column in columns)
            {
                var v = column.Hidden ? null : AskView(column, row);
                if (v != null)
                    v.Frame = new CGRect(x, 0, column.Width, height);
                views.Add(v);
                x += column.Hidden ? 0 : column.Width + IntercellSpacing.Width;
            }
            rowView.SetColumnViews(views);
            AddSubview(rowView);
            if (source != null)
                source.DidAddRowView(this, rowView, row);
            else
                tableDelegate?.DidAddRowView(this, rowView, row);
            return rowView;
        }

        private void Recycle(NSView view)
        {
            if (view is NSTableRowView rowView)
            {
                for (var c = 0; c < rowView.NumberOfColumns; c++)
                {
                    var v = rowView.StoredColumnView(c);
                    if (v != null)
                        Recycle(v);
                }
                rowView.RemoveFromSuperview();
                return;
            }
            view.RemoveFromSuperview();
            if (string.IsNullOrEmpty(view.Identifier))
                return;
            if (!reusable.TryGetValue(view.Identifier, out var pool))
                reusable[view.Identifier] = pool = new Stack<NSView>();
            pool.Push(view);
        }

        // A view of the identifier that a reload set free, or null (there are no nib templates here).
        public NSView MakeView(string identifier, NSObject owner)
        {
            if (identifier != null && reusable.TryGetValue(identifier, out var pool) && pool.Count > 0)
                return pool.Pop();
            return null;
        }

        public NSView GetView(nint column, nint row, bool makeIfNecessary)
        {
            if (row < 0 || row >= rows.Count || column < 0 || column >= columns.Count)
                return null;
            var rowView = rows[(int)row];
            var v = rowView.StoredColumnView((int)column);
            if (v == null && makeIfNecessary)
            {
                v = AskView(columns[(int)column], row);
                rowView.SetColumnView((int)column, v);
            }
            return v;
        }

        public NSTableRowView GetRowView(nint row, bool makeIfNecessary) => row >= 0 && row < rows.Count ? rows[(int)row] : null;

        public nint RowForView(NSView view)
        {
            for (var v = view; v != null; v = v.Superview)
                if (v is NSTableRowView r)
                    return rows.IndexOf(r);
            return -1;
        }

        public nint ColumnForView(NSView view)
        {
            for (var v = view; v != null; v = v.Superview)
            {
                if (v.Superview is NSTableRowView r)
                {
                    for (var c = 0; c < r.NumberOfColumns; c++)
                        if (r.StoredColumnView(c) == v)
                            return c;
                }
            }
            return -1;
        }

        public nint GetRow(CGPoint point) => RowAtPoint(point);

        public nint RowAtPoint(CGPoint point)
        {
            for (var i = 0; i < rows.Count; i++)
            {
                var f = rows[i].Frame;
                if (point.Y >= f.Y && point.Y < f.Y + f.Height)
                    return i;
            }
            return -1;
        }

        public nint GetColumn(CGPoint point)
        {
            nfloat x = 0;
            for (var i = 0; i < columns.Count; i++)
            {
                if (columns[i].Hidden)
                    continue;
                if (point.X >= x && point.X < x + columns[i].Width)
                    return i;
                x += columns[i].Width + IntercellSpacing.Width;
            }
            return -1;
        }

        public CGRect RectForRow(nint row) => row >= 0 && row < rows.Count ? rows[(int)row].Frame : CGRect.Empty;

        public void NoteNumberOfRowsChanged() => ReloadData();

        public void NoteHeightOfRowsWithIndexesChanged(NSIndexSet indexSet) { }

        public void BeginUpdates() { }

        public void EndUpdates() { }

        public void InsertRows(NSIndexSet indexes, NSTableViewAnimation withAnimation) => ReloadData();

        public void RemoveRows(NSIndexSet indexes, NSTableViewAnimation withAnimation)
        {
            var removed = indexes.Select(i => (nint)i).ToList();
            var kept = selected.Where(s => !removed.Contains(s)).Select(s => s - removed.Count(r => r < s)).ToList();
            selected.Clear();
            foreach (var k in kept)
                selected.Add(k);
            ReloadData();
        }

        public void MoveRow(nint oldIndex, nint newIndex) => ReloadData();

        public void ScrollRowToVisible(nint row) { }

        public void ScrollColumnToVisible(nint column) { }

        public nint SelectedRow => selected.Count == 0 ? -1 : selected.Min;

        public NSIndexSet SelectedRows => NSIndexSet.FromArray(selected.ToArray());

        public nint SelectedRowCount => selected.Count;

        public nint SelectedColumn => -1;

        public bool IsRowSelected(nint row) => selected.Contains(row);

        public void SelectRow(nint row, bool byExtendingSelection) => SelectRows(new NSIndexSet(row), byExtendingSelection);

        // Selects the rows the delegate allows; SelectionDidChange is posted when the selection changed.
        public void SelectRows(NSIndexSet indexes, bool byExtendingSelection)
        {
            var before = selected.ToArray();
            if (!byExtendingSelection)
                selected.Clear();
            foreach (var i in indexes)
            {
                var row = (nint)i;
                if (row < 0 || row >= rowCount)
                    continue;
                if (!AllowsMultipleSelection && selected.Count > 0)
                    selected.Clear();
                selected.Add(row);
            }
            if (!before.SequenceEqual(selected))
            {
                ApplySelection();
                PostSelectionDidChange();
            }
        }

        public void DeselectRow(nint row)
        {
            if (selected.Remove(row))
            {
                ApplySelection();
                PostSelectionDidChange();
            }
        }

        public void DeselectAll(NSObject sender)
        {
            if (selected.Count == 0)
                return;
            selected.Clear();
            ApplySelection();
            PostSelectionDidChange();
        }

        public void SelectAll(NSObject sender)
        {
            if (!AllowsMultipleSelection)
                return;
            SelectRows(NSIndexSet.FromArray(Enumerable.Range(0, (int)rowCount).ToArray()), false);
        }

        // The user clicks a row: the delegate is asked whether it may be selected, and a double click
        // sends the double action.
        public void ClickRow(nint row, nint column = default, bool doubleClick = false, bool extend = false)
        {
            ClickedRow = row;
            ClickedColumn = column;
            if (row >= 0 && row < rowCount && AskShouldSelect(row))
            {
                var n = new NSNotification(new NSString("NSTableViewSelectionIsChangingNotification"), this);
                if (source != null)
                    source.SelectionIsChanging(n);
                else
                    tableDelegate?.SelectionIsChanging(n);
                SelectRow(row, extend && AllowsMultipleSelection);
            }
            else if (row < 0 && AllowsEmptySelection)
            {
                DeselectAll(this);
            }
            if (doubleClick)
            {
                DoubleClick?.Invoke(this, EventArgs.Empty);
                if (DoubleAction != null)
                    NSApplication.SharedApplication.SendAction(DoubleAction, Target, this);
            }
            else
            {
                SendAction(Action, Target);
            }
        }

        private void ApplySelection()
        {
            for (var i = 0; i < rows.Count; i++)
            {
                var on = selected.Contains(i);
                if (rows[i].Selected != on)
                    rows[i].Selected = on;
            }
        }

        private void PostSelectionDidChange()
        {
            var n = new NSNotification(new NSString("NSTableViewSelectionDidChangeNotification"), this);
            if (source != null)
                source.SelectionDidChange(n);
            else
                tableDelegate?.SelectionDidChange(n);
        }

        public void EditColumn(nint column, nint row, NSEvent theEvent, bool select) { }

        public void RegisterNib(NSNib nib, string identifier) { }
    }

    public class NSNib : NSObject
    {
    }

    public class NSOutlineView : NSTableView
    {
        public bool IsItemExpanded(NSObject item) => false;
        public void ExpandItem(NSObject item) { }
        public void CollapseItem(NSObject item) { }
    }

    public class NSMenuDelegate : NSObject
    {
        public virtual void MenuWillOpen(NSMenu menu) { }
        public virtual void MenuDidClose(NSMenu menu) { }
        public virtual void NeedsUpdate(NSMenu menu) { }
        public virtual void MenuWillHighlightItem(NSMenu menu, NSMenuItem item) { }
        public virtual nint MenuItemCount(NSMenu menu) => menu.Count;
    }

    public class NSMenu : NSObject
    {
        private readonly List<NSMenuItem> items = new List<NSMenuItem>();

        public NSMenu()
        {
        }

        public NSMenu(string aTitle)
        {
            Title = aTitle;
        }

        public NSMenu(IntPtr handle)
        {
        }

        public string Title { get; set; } = string.Empty;
        public bool AutoEnablesItems { get; set; } = true;
        public bool ShowsStateColumn { get; set; } = true;
        public NSFont Font { get; set; }
        public nfloat MinimumWidth { get; set; }
        public NSMenuDelegate Delegate { get; set; }
        public NSMenu Supermenu { get; internal set; }
        public NSMenuItem HighlightedItem { get; private set; }
        public bool IsOpen { get; private set; }

        public NSMenuItem[] Items
        {
            get => items.ToArray();
            set
            {
                RemoveAllItems();
                foreach (var i in value ?? Array.Empty<NSMenuItem>())
                    AddItem(i);
            }
        }

        public nint Count => items.Count;

        public virtual void AddItem(NSMenuItem newItem) => InsertItem(newItem, items.Count);

        public NSMenuItem AddItem(string title, Selector action, string charCode)
        {
            var item = new NSMenuItem(title, action, charCode);
            AddItem(item);
            return item;
        }

        public virtual void InsertItem(NSMenuItem newItem, nint index)
        {
            if (newItem.Menu != null && newItem.Menu != this)
                throw new InvalidOperationException("The menu item is already in another menu.");
            items.Remove(newItem);
            items.Insert((int)Math.Min(index, items.Count), newItem);
            newItem.Menu = this;
            if (newItem.Submenu != null)
                newItem.Submenu.Supermenu = this;
        }

        public void RemoveItem(NSMenuItem item)
        {
            if (items.Remove(item))
                item.Menu = null;
        }

        public void RemoveItemAt(nint index)
        {
            var item = items[(int)index];
            items.RemoveAt((int)index);
            item.Menu = null;
        }

        public void RemoveAllItems()
        {
            foreach (var i in items)
                i.Menu = null;
            items.Clear();
        }

        public NSMenuItem ItemAt(nint index) => index >= 0 && index < items.Count ? items[(int)index] : null;

        public NSMenuItem ItemWithTitle(string title) => items.FirstOrDefault(i => i.Title == title);

        public NSMenuItem ItemWithTag(nint tag) => items.FirstOrDefault(i => i.Tag == tag);

        public nint IndexOf(NSMenuItem item) => items.IndexOf(item);

        public nint IndexOf(string title) => items.FindIndex(i => i.Title == title);

        public nint IndexOfItem(NSMenuItem item) => IndexOf(item);

        public nint IndexOfItemWithTag(nint tag) => items.FindIndex(i => i.Tag == tag);

        public nint IndexOfItemWithSubmenu(NSMenu submenu) => items.FindIndex(i => i.Submenu == submenu);

        public NSMenuItem this[nint index] => ItemAt(index);

        // Validates each item: with AutoEnablesItems, an item with an action is enabled when its target
        // (or the responder chain) can take the action, or when it has Activated handlers.
        public void Update()
        {
            Delegate?.NeedsUpdate(this);
            if (!AutoEnablesItems)
                return;
            foreach (var i in items)
                i.Validate();
        }

        // The menu opens (the user clicks it): its delegate hears of it and the items are validated.
        public void Open()
        {
            IsOpen = true;
            Delegate?.MenuWillOpen(this);
            Update();
        }

        public void Close()
        {
            if (!IsOpen)
                return;
            IsOpen = false;
            Delegate?.MenuDidClose(this);
        }

        public void CancelTracking() => Close();

        // Performs the item's action as if the user chose it, then closes the menu.
        public void PerformActionForItem(nint index)
        {
            var item = ItemAt(index);
            if (item == null)
                return;
            HighlightedItem = item;
            item.Activate();
            Close();
            HighlightedItem = null;
        }

        public bool PerformKeyEquivalent(NSEvent theEvent)
        {
            foreach (var i in items)
            {
                if (i.Submenu != null && i.Submenu.PerformKeyEquivalent(theEvent))
                    return true;
                if (!string.IsNullOrEmpty(i.KeyEquivalent) && i.KeyEquivalent == theEvent.CharactersIgnoringModifiers && i.Enabled)
                {
                    i.Activate();
                    return true;
                }
            }
            return false;
        }

        public bool PopUpMenu(NSMenuItem positionedItem, CGPoint location, NSView inView)
        {
            Open();
            return true;
        }

        public static void PopUpContextMenu(NSMenu menu, NSEvent theEvent, NSView view) => menu.Open();

        public static void PopUpContextMenu(NSMenu menu, NSEvent theEvent, NSView view, NSFont font) => menu.Open();

        public static bool MenuBarVisible() => false;
    }

    public class NSMenuItem : NSObject
    {
        private NSMenu submenu;

        public NSMenuItem()
        {
        }

        public NSMenuItem(IntPtr handle)
        {
        }

        public NSMenuItem(string title)
        {
            Title = title;
        }

        public NSMenuItem(string title, string charCode)
        {
            Title = title;
            KeyEquivalent = charCode ?? string.Empty;
        }

        public NSMenuItem(string title, EventHandler handler) : this(title)
        {
            Activated += handler;
        }

        public NSMenuItem(string title, string charCode, EventHandler handler) : this(title, charCode)
        {
            Activated += handler;
        }

        public NSMenuItem(string title, string charCode, EventHandler handler, Func<NSMenuItem, bool> validator) : this(title, charCode, handler)
        {
            ValidateMenuItem = validator;
        }

        public NSMenuItem(string title, Selector selectorAction, string charCode) : this(title, charCode)
        {
            Action = selectorAction;
        }

        private static NSMenuItem CreateSeparator() => new NSMenuItem { IsSeparatorItem = true, Enabled = false };

        public static NSMenuItem SeparatorItem => CreateSeparator();

        public string Title { get; set; } = string.Empty;
        public NSAttributedString AttributedTitle { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Hidden { get; set; }
        public bool IsSeparatorItem { get; private set; }
        public NSCellStateValue State { get; set; }
        public nint Tag { get; set; }
        public nint IndentationLevel { get; set; }
        public string KeyEquivalent { get; set; } = string.Empty;
        public NSEventModifierMask KeyEquivalentModifierMask { get; set; } = NSEventModifierMask.CommandKeyMask;
        public NSImage Image { get; set; }
        public NSImage OnStateImage { get; set; }
        public NSImage OffStateImage { get; set; }
        public string ToolTip { get; set; }
        public string Identifier { get; set; }
        public NSObject RepresentedObject { get; set; }
        public NSView View { get; set; }
        public bool Alternate { get; set; }
        public NSMenu Menu { get; internal set; }
        public NSObject Target { get; set; }
        public Selector Action { get; set; }
        public Func<NSMenuItem, bool> ValidateMenuItem { get; set; }

        public NSMenu Submenu
        {
            get => submenu;
            set
            {
                submenu = value;
                if (value != null)
                    value.Supermenu = Menu;
            }
        }

        public bool HasSubmenu => submenu != null;

        public bool IsHighlighted => Menu?.HighlightedItem == this;

        public NSMenuItem ParentItem => Menu?.Supermenu?.Items.FirstOrDefault(i => i.Submenu == Menu);

        public event EventHandler Activated;

        internal bool HasActivatedHandlers => Activated != null;

        internal void Validate()
        {
            if (IsSeparatorItem)
                return;
            if (ValidateMenuItem != null)
            {
                Enabled = ValidateMenuItem(this);
                return;
            }
            if (Activated != null)
            {
                Enabled = true;
                return;
            }
            if (Action != null)
                Enabled = Target != null ? Action.FindMethod(Target) != null : true;
        }

        // The user chooses the item: Activated is raised and the action sent.
        public virtual void Activate()
        {
            if (!Enabled || IsSeparatorItem)
                return;
            Activated?.Invoke(this, EventArgs.Empty);
            if (Action != null)
                NSApplication.SharedApplication.SendAction(Action, Target, this);
        }
    }
}
