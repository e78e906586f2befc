using App.Common;
using Events;
using Seldevel.Controller;

namespace Seldevel.Model
{
    /// <summary>The collector's state of a summary row (running, paused, closed).</summary>
    public class StatusColumn : ColumnDef
    {
        public StatusColumn(string name, string caption, double width)
            : base(name, caption, ColumnAlignment.Center, width)
        {
        }

        public override string GetDisplayText(GridRow row) => row == null ? string.Empty : row.c().ToString();

        public override int Compare(GridRow x, GridRow y) => StatusSortColumn.Rank(x).CompareTo(StatusSortColumn.Rank(y));
    }

    /// <summary>
    /// The order used when a summary is sorted by its status column: running rows first, then paused, then the
    /// rest; among equals, rows with loss come before clean ones.
    /// </summary>
    public class StatusSortColumn : ColumnDef
    {
        public StatusSortColumn()
            : base(string.Empty, string.Empty, ColumnAlignment.Center, 0d, 0f, false)
        {
        }

        public override string GetDisplayText(GridRow row) => row == null ? string.Empty : row.c().ToString();

        public override int Compare(GridRow x, GridRow y)
        {
            int result = Rank(x).CompareTo(Rank(y));
            if (result != 0)
            {
                return result;
            }
            return y.HasLoss().CompareTo(x.HasLoss());
        }

        internal static int Rank(GridRow row)
        {
            switch (row?.c() ?? CollectorStatus.Uninitialized)
            {
                case CollectorStatus.Running:
                    return 0;
                case CollectorStatus.Paused:
                case CollectorStatus.AdminPaused:
                    return 1;
                case CollectorStatus.Uninitialized:
                    return 2;
                default:
                    return 3;
            }
        }
    }
}
