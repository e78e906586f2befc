using System.Collections.Generic;
using Sessions;

namespace App.Common
{
    /// <summary>
    /// Orders rows by a list of comparers: the first one that tells two rows apart decides. Descending reverses
    /// the whole order. Summary entries are ordered by their rows.
    /// </summary>
    public class CompositeComparer : IComparer<GridRow>, IComparer<ProxyConnection>
    {
        private readonly List<IComparer<GridRow>> comparers;
        private readonly bool descending;

        public CompositeComparer(IEnumerable<IComparer<GridRow>> comparers, bool descending)
        {
            this.comparers = new List<IComparer<GridRow>>(comparers);
            this.descending = descending;
        }

        public int Compare(GridRow x, GridRow y)
        {
            foreach (IComparer<GridRow> comparer in comparers)
            {
                int result = comparer.Compare(x, y);
                if (result != 0)
                {
                    return descending ? -result : result;
                }
            }
            return 0;
        }

        public int Compare(ProxyConnection x, ProxyConnection y) => Compare(x?.Context, y?.Context);
    }
}
