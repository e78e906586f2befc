/*
 * Builds the cells of a grid row one column index at a time, caching each and styling the summary
 * and value columns specially. CreateCell keeps references to those two cells, so SetSummaryText
 * and SetValueText only take effect once CreateCell has made them. RefreshCells rebinds the row to
 * a TraceRow and lets ordinary columns render from it, leaving heading, label and value text
 * untouched. DrawBackground fills the row and can stroke a border line.
 */
using System.Linq;
using AppKit;
using CoreGraphics;
using a;
using c;
using Callbacks;
using D;
using Apple.Interop;
using App.StringTables;
using Seldevel.Model;
using Seldevel.Settings;

namespace GraphWidgets
{
    public class GridRowView : GridRow
    {
        GridCell DateCell;
        GridCell TimeCell;

        private bool drawTopBorder = false;

        /// <summary>
        /// Display border line on row or not.
        /// </summary>
        public bool DrawTopBorder
        {
            get { return drawTopBorder; }
            set 
            {
                // Redraws only when the value actually changes, so repeated assignments cost
                // nothing.
                if (drawTopBorder != value)
                {
                    drawTopBorder = value;
                    NeedsDisplay = true;
                }
            }
        }

        public GridRowView(GridType type, DisplaySettings displaySettings, ColumnSet columns, GridRow.ColumnIndexMapper indexMapper, ItemOrderComparer comparer)
            : base(type, displaySettings, columns, indexMapper, comparer)
        {
        }

        public override ColumnCell CreateCell(int i)
        {
            // An existing cell at index i is returned as is, without its styling being applied
            // again; ElementAtOrDefault gives null when i is past the end.
            var cell = Cells().ElementAtOrDefault(i);

            if (cell != null)
            {
                return cell;
            }

            var cd = columnSet[i];

            cell = new GridCell(this, cd);

            // Only PingResultsRotated grids give the summary column this centred, dimmed style; in
            // other grid types TimeCell stays null and SetSummaryText does nothing.
            if (cd.Name == StringCache.SummaryColumnName() && gridType == GridType.PingResultsRotated)
            {
                TimeCell = cell as GridCell;

                ColumnCell c = cell;
                var paragraphStyle = new NSMutableParagraphStyle
                {
                    LineBreakMode = NSLineBreakMode.TruncatingTail,
                    Alignment = NSTextAlignment.Center,
                    TighteningFactorForTruncation = 0
                };
                c.DefaultParagraphStyle = paragraphStyle;
                cell.Alignment = NSTextAlignment.Center;

                cell.TextColor = cell.TextColor.ColorWithAlphaComponent(0.6f);
                TimeCell.SetSummaryStyle(true);
            }

            // This chain is separate from the summary check above, so a column matched there is
            // also tested here for heading or value.
            if (cd.Name == StringCache.HeadingColumnName())
            {
                // The heading text depends on the grid type: TraceGraphRotated gets the round-trip
                // label, and every other type gets the default heading.
                cell.Value = gridType == GridType.TraceGraphRotated ? LocalizationResources.Strings.TraceGraphRoundTrip : StringCache.DefaultHeadingText();
                cell.Alignment = NSTextAlignment.Right;
                cell.Font = NSFont.BoldSystemFontOfSize(cell.Font.PointSize);
            }
            else if (cd.Name == StringCache.ValueColumnName())
            {
                DateCell = cell as GridCell;

                ColumnCell c = cell;
                var paragraphStyle = new NSMutableParagraphStyle
                {
                    LineBreakMode = NSLineBreakMode.TruncatingTail,
                    Alignment = NSTextAlignment.Right,
                    TighteningFactorForTruncation = 0
                };
                c.DefaultParagraphStyle = paragraphStyle;
                cell.Alignment = NSTextAlignment.Right;

                DateCell.SetValueStyle(true);

                // The colour range spans the full current text, from 0 to Value.Length.
                DateCell.SetTextColor(NSColor.Text, new Foundation.NSRange(0, DateCell.Value.Length));
            }

            // Stored at index i so that a later CreateCell(i) returns this same instance.
            Cells().Insert(i, cell);

            return cell;
        }


        public override void RefreshCells(TraceRow row)
        {
            // The row item is set before the loop so that each RowItem() call sees the new row; if
            // it is null, every cell is blanked.
            SetRowItem(row);

            foreach (var cell in Cells())
            {
                if (RowItem() == null)
                {
                    cell.Value = string.Empty;
                    continue;
                }

                var cd = cell.Column().Name;

                // Heading, label and value cells are skipped so that refreshing keeps text set
                // elsewhere, such as the heading chosen in CreateCell or text from SetValueText.
                if (cd != StringCache.ValueColumnName() && cd != StringCache.LabelColumnName() && cd != StringCache.HeadingColumnName())
                {
                    cell.ShowRow(RowItem());
                }
            }
        }

        /// <summary>
        /// Draws the background.
        /// </summary>
        /// <param name='rect'>
        /// Dirty rect.
        /// </param>
        public override void DrawBackground(CoreGraphics.CGRect rect)
        {
            var g = NSGraphicsContext.CurrentContext.GraphicsPort;

            g.SetFillColor(NSColor.WindowBackground.CGColor);
            // The whole Bounds is filled, not just the dirty rect passed in.
            g.FillRect(Bounds);

            if (DrawTopBorder)
            {
                // The 2-point stroke is centred on y=0, so only about one point of it falls inside
                // the bounds.
                g.MoveTo(0f, 0f);
                g.AddLineToPoint(Bounds.Width, 0f);

                g.SetStrokeColor(ColorExtensions.ToCGColor(DisplayPreferences.CreateColor(0, 0, 0.72f, 1)));

                g.SetLineWidth(2.0f);
                g.StrokePath();
            }
        }

        public void SetSummaryText(string j)
        {
            // This returns without effect until CreateCell has built the summary cell in a
            // PingResultsRotated grid.
            if (TimeCell == null)
            {
                return;
            }

            TimeCell.Value = j;
        }

        public void SetValueText(string j)
        {
            if (DateCell == null)
            {
                return;
            }

            DateCell.Value = j;

            // The colour is applied again over the new string's length, because the old range may
            // not fit; for "12 ms" the range is (0, 5).
            DateCell.SetTextColor(NSColor.Text, new Foundation.NSRange(0, j.Length));
        }
    }
}
