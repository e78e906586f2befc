/*
 * Adapts the NSTableViewSource callbacks to delegates supplied at construction, so a caller
 * defines the table's rows, views, heights, selection and sorting without subclassing. Each
 * override passes its arguments unchanged to one stored delegate and returns that delegate's
 * result. The two selection notifications call parameterless actions and drop the NSNotification.
 * A null delegate throws NullReferenceException when its callback fires, because no override
 * checks for null.
 */
using System;

using AppKit;
using Foundation;

namespace Callbacks
{
	public class DelegatingTableSource : NSTableViewSource
	{
		DelegatingTableSource.ViewForItemHandler viewForItemHandler;
		DelegatingTableSource.RowCountHandler rowCountHandler;
		DelegatingTableSource.RowHeightHandler rowHeightHandler;
		DelegatingTableSource.ShouldSelectRowHandler shouldSelectRowHandler;
		DelegatingTableSource.RowViewHandler rowViewHandler;
		DelegatingTableSource.SortChangedHandler sortChangedHandler;

        System.Action selectionDidChange;
        System.Action selectionIsChanging;

		/// <summary>
		/// Callers passing lambdas positionally must follow this order: view, row count, height,
		/// selection filter, row view, sort, then the did-change and is-changing actions.
		/// </summary>
		public DelegatingTableSource(ViewForItemHandler viewForItem, RowCountHandler rowCount, RowHeightHandler rowHeight, ShouldSelectRowHandler shouldSelectRow, RowViewHandler rowView, SortChangedHandler sortChanged, System.Action didChange, System.Action isChanging)
		{
			this.viewForItemHandler = viewForItem;
			this.rowCountHandler = rowCount;
			this.rowHeightHandler = rowHeight;
			this.shouldSelectRowHandler = shouldSelectRow;
			this.selectionDidChange = didChange;
			this.selectionIsChanging = isChanging;
			this.rowViewHandler = rowView;
			this.sortChangedHandler = sortChanged;
		}


        /// <summary>
        /// AppKit calls this after a sortable column header is clicked; the argument holds the
        /// previous descriptors, and the new ones are read from tableView.SortDescriptors.
        /// </summary>
        public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
		{
			this.sortChangedHandler(tableView, oldDescriptors);
		}

		/// <summary>
		/// The count returned here bounds the row indexes, 0 to count-1, that the other row
		/// callbacks receive.
		/// </summary>
		public override nint GetRowCount(NSTableView tableView)
		{
		    return (this.rowCountHandler(tableView));
		}

	    public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
		    return (this.viewForItemHandler(tableView, tableColumn, row));
		}

	    public override NSTableRowView GetRowView(NSTableView tableView, nint row)
		{
		    return (this.rowViewHandler(tableView, row));
		}

	    public override nfloat GetRowHeight(NSTableView tableView, nint row)
		{
		    return (this.rowHeightHandler(tableView, row));
		}

	    public override Boolean ShouldSelectRow(NSTableView tableView, nint row)
		{
		    return (this.shouldSelectRowHandler(tableView, row));
		}

        /// <summary>
        /// The notification is discarded, so the action must read the new selection from the table
        /// itself.
        /// </summary>
        public override void SelectionDidChange(NSNotification notification)
		{
			this.selectionDidChange();
		}

		public override void SelectionIsChanging(NSNotification notification)
		{
			this.selectionIsChanging();
		}

		/// <summary>
		/// The delegate types are nested, so outside code names them as
		/// DelegatingTableSource.ViewForItemHandler and so on.
		/// </summary>
		public delegate NSView ViewForItemHandler(NSTableView tableView, NSTableColumn tableColumn, nint row);

	    public delegate NSTableRowView RowViewHandler(NSTableView tableView, nint row);

	    public delegate nfloat RowHeightHandler(NSTableView tableView, nint row);

	    public delegate Boolean ShouldSelectRowHandler(NSTableView tableView, nint row);

	    public delegate nint RowCountHandler(NSTableView tableView);

	    public delegate void SortChangedHandler(NSTableView tableView, NSSortDescriptor[] oldDescriptors);
	}
}
