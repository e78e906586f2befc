using System;
using System.Collections.Generic;
using App.Common;

namespace Seldevel.Model
{
    /// <summary>
    /// One column of a grid (trace window hops, summary targets, the exported trace graph): its name, heading,
    /// alignment, width and how it reads its text from a row. A column also orders rows (sort by column).
    /// </summary>
    public abstract class ColumnDef : IComparer<GridRow>
    {
        protected ColumnDef(string name, string caption, ColumnAlignment align, double width, float sizeAbility = 0f, bool visible = true)
        {
            Name = name;
            Caption = caption;
            Align = align;
            Width = width;
            SizeAbility = sizeAbility;
            Visible = visible;
        }

        /// <summary>The column's key: layouts, exports and the web interface find a column by it.</summary>
        public string Name { get; set; }

        /// <summary>The heading shown.</summary>
        public string Caption { get; set; }

        public ColumnAlignment Align { get; set; }

        /// <summary>The default width in points.</summary>
        public double Width { get; set; }

        /// <summary>How much of the spare width the column takes when the grid is wider than its columns (0: none).</summary>
        public float SizeAbility { get; set; }

        public bool Visible { get; set; }

        /// <summary>The cell that measures this column's text on screen (set by the cell when it is created).</summary>
        public Callbacks.ITextMeasurer TextMeasurer { get; set; }

        /// <summary>The text of this column for a row.</summary>
        public abstract string GetDisplayText(GridRow row);

        /// <summary>Orders two rows by this column; by default by the column's text.</summary>
        public virtual int Compare(GridRow x, GridRow y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            return string.Compare(GetDisplayText(x), GetDisplayText(y), StringComparison.CurrentCultureIgnoreCase);
        }

        protected static int CompareValues(float x, float y)
        {
            // rows without a value sort after those with one
            if (float.IsNaN(x))
            {
                return float.IsNaN(y) ? 0 : 1;
            }
            if (float.IsNaN(y))
            {
                return -1;
            }
            return x.CompareTo(y);
        }

        public override string ToString() => Name;
    }

    /// <summary>The row's latency indicator (drawn by the graph cell); its text is the average latency.</summary>
    public class GraphColumnDef : ColumnDef
    {
        public GraphColumnDef(string name, string caption, double width, float sizeAbility = 1f)
            : base(name, caption, ColumnAlignment.Left, width, sizeAbility)
        {
        }

        public override string GetDisplayText(GridRow row)
        {
            float value = row.GetAverageLatency();
            return float.IsNaN(value) ? string.Empty : Math.Round(value).ToString();
        }

        public override int Compare(GridRow x, GridRow y) => CompareValues(x.GetAverageLatency(), y.GetAverageLatency());
    }

    /// <summary>The host's address (the latency pill cell shows it over the latency colour).</summary>
    public class IpColumnDef : ColumnDef
    {
        public IpColumnDef(string name, string caption, double width, ColumnAlignment align = ColumnAlignment.Left)
            : base(name, caption, align, width)
        {
        }

        public override string GetDisplayText(GridRow row) => row.IpAddressText();

        public override int Compare(GridRow x, GridRow y)
        {
            byte[] a = x.GetHost()?.IPAddress?.GetAddressBytes() ?? Array.Empty<byte>();
            byte[] b = y.GetHost()?.IPAddress?.GetAddressBytes() ?? Array.Empty<byte>();
            if (a.Length != b.Length)
            {
                return a.Length.CompareTo(b.Length);
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return 0;
        }
    }

    /// <summary>A button in the row (it opens the row's own window); it has no text and orders by hop.</summary>
    public class ButtonColumnDef : ColumnDef
    {
        public ButtonColumnDef(string name, string caption, double width)
            : base(name, caption, ColumnAlignment.Center, width)
        {
        }

        public override string GetDisplayText(GridRow row) => string.Empty;

        public override int Compare(GridRow x, GridRow y) => x.GetHopNumber().CompareTo(y.GetHopNumber());
    }
}
