using AppKit;
using GraphWidgets;
using Seldevel.Model;

namespace Callbacks
{
    /// <summary>
    /// A text cell of a rotated grid (GridRowView): besides the plain column text it can be styled as the
    /// summary (time) cell, dimmed, or as the value cell, in the control text colour.
    /// </summary>
    public class GridCell : ColumnCell
    {
        private bool summaryStyle;
        private bool valueStyle;

        public GridCell(GridRowView rowView, ColumnDef columnDef) : base(rowView, columnDef)
        {
        }

        public bool IsSummaryStyle() => summaryStyle;

        public bool IsValueStyle() => valueStyle;

        /// <summary>The summary (time) cell: its text is shown dimmed.</summary>
        public void SetSummaryStyle(bool value)
        {
            summaryStyle = value;
            TextColor = value ? NSColor.Text.ColorWithAlphaComponent(0.6f) : NSColor.Text;
            NeedsDisplay = true;
        }

        /// <summary>The value cell: its text is shown in the text colour, never dimmed.</summary>
        public void SetValueStyle(bool value)
        {
            valueStyle = value;
            if (value)
            {
                TextColor = NSColor.Text;
            }
            NeedsDisplay = true;
        }
    }
}
