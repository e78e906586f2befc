using System.Collections.Generic;

namespace App.Common
{
    /// <summary>The last tie-breaker of a sort: the host id, then the hop number, so the order is stable.</summary>
    public class RowIdComparer : IComparer<GridRow>
    {
        public int Compare(GridRow x, GridRow y)
        {
            int a = x?.GetHost()?.HostID ?? 0;
            int b = y?.GetHost()?.HostID ?? 0;
            if (a != b)
            {
                return a.CompareTo(b);
            }
            return (x?.GetHopNumber() ?? 0).CompareTo(y?.GetHopNumber() ?? 0);
        }
    }
}
