/*
 * Context menu for a grid row with two groups. One is headed by the host's preferred name and has
 * a copy-name item; the other is headed by the IP address text and has a copy-IP item. BuildMenus
 * assembles both groups. UpdateMenuTitles fills the header titles from a given row and sets the
 * title and visibility of the time-graph item.
 */
using AppKit;
using Callbacks;
using IxdaRex.Mac;
using TraceWindows;


namespace GraphWidgets
{
    public class RowMenu : ContextMenuBase
    {
      private GridRow _rowView;
      private TrackedMenuItem _titleCell = new TrackedMenuItem();
      private MenuItemGroup _timeGraphCell = new MenuItemGroup(null, null);
      private TrackedMenuItem _copyName = new TrackedMenuItem(LocalizationResources.Strings.TraceGraphRowMenuClipboardCopyName);
      private TrackedMenuItem _timeGraphMenuCell = new TrackedMenuItem();
      private MenuItemGroup _ipCell = new MenuItemGroup(null, null);
      private TrackedMenuItem _copyIp = new TrackedMenuItem(LocalizationResources.Strings.TraceGraphRowMenuClipboardCopyIP);
      private TrackedMenuItem _show = new TrackedMenuItem(LocalizationResources.Strings.TraceGraphRowMenuShowTimeGraph);

      public TrackedMenuItem TitleCell() =>
        this._titleCell;

      public MenuItemGroup TimeGraphCell() =>
        this._timeGraphCell;

      public TrackedMenuItem CopyNameItem() =>
        this._copyName;

      public TrackedMenuItem TimeGraphMenuCell() =>
        this._timeGraphMenuCell;

      public MenuItemGroup IpCell() =>
        this._ipCell;

      public TrackedMenuItem ClipboardCell() =>
        this._copyIp;

      public TrackedMenuItem ShowTimeGraphItem() =>
        this._show;

      public GridRow RowView() =>
        this._rowView;

      private void SetRowView(GridRow value) =>
        this._rowView = value;

      public RowMenu()
      {
      }

      protected override void BuildMenus()
      {
        MenuEntries[] entries = new MenuEntries[2];
        entries[0] = new MenuEntries(this.TimeGraphCell(), this.TitleCell(), new NSMenuItem[1]
        {
          this.CopyNameItem()
        });
        entries[1] = new MenuEntries(this.IpCell(), this.TimeGraphMenuCell(), new NSMenuItem[1]
        {
          this.ClipboardCell()
        });
        this.SetMenuEntries(entries);
      }

      /// <summary>
      /// The row's RowItem() must be non-null, because its host and IP text are read directly. The
      /// row is stored, so RowView() returns the row the menu was last prepared for.
      /// </summary>
      public void UpdateMenuTitles(
        GridRow row,
        bool showingTimeValueGraph,
        bool graphColumnFound)
      {
        // The title switches between the hide and show strings to match the current state. The
        // item is hidden when no graph column was found.
        this.ShowTimeGraphItem().Title = showingTimeValueGraph ? LocalizationResources.Strings.TraceGraphRowMenuHideTimeGraph : LocalizationResources.Strings.TraceGraphRowMenuShowTimeGraph;
        this.SetRowView(row);
        this.TitleCell().Title = row.RowItem().Host().PreferredName;
        this.TimeGraphMenuCell().Title = row.RowItem().IpAddressText();
        this.ShowTimeGraphItem().Hidden = !graphColumnFound;
      }
    }
}
