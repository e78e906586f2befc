using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.ViewModel;

namespace CacheEntries
{
    /// <summary>The display states of a grid's columns, as a window's layout keeps them.</summary>
    public class ColumnStateSet : List<ColumnDisplayState>
    {
        public ColumnStateSet()
        {
        }

        public ColumnStateSet(IEnumerable<ColumnDisplayState> states)
            : base(states ?? Enumerable.Empty<ColumnDisplayState>())
        {
        }

        public ColumnDisplayState Find(string columnName)
        {
            return this.FirstOrDefault(s => string.Equals(s.ColDefName, columnName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
