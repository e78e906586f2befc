using System;
using AppKit;
using Seldevel.Model;

namespace Callbacks
{
    /// <summary>
    /// The button column's cell of a grid row: a click toggles whether the row's time graph is shown (the row
    /// item's highlighted state) and tells the OnClicked handlers that the row must be updated.
    /// </summary>
    public class ButtonCell : ColumnCell
    {
        private readonly GridType gridType;
        private Action<GridRow> clicked;

        public ButtonCell(GridType gridType, GridRow rowView, ColumnDef columnDef) : base(rowView, columnDef)
        {
            this.gridType = gridType;
        }

        public GridType GridType() => gridType;

        public void AddOnClicked(Action<GridRow> handler) => clicked += handler;

        public void RemoveOnClicked(Action<GridRow> handler) => clicked -= handler;

        /// <summary>Shows the row's new state (its target address changed) and redraws.</summary>
        public void Refresh(TraceRow row)
        {
            ShowRow(row);
            NeedsDisplay = true;
        }

        public void A(TraceRow row) => Refresh(row);

        public override void MouseDown(NSEvent theEvent)
        {
            TraceRow row = owner?.RowItem();
            if (row == null)
            {
                base.MouseDown(theEvent);
                return;
            }
            row.d(!row.d());
            NeedsDisplay = true;
            clicked?.Invoke(owner);
        }
    }
}
