using System;
using System.Collections.Generic;
using System.Linq;
using CacheEntries;

namespace Seldevel.Common
{
    /// <summary>
    /// The columns added to the grids' default ones: the user's custom-value columns and the
    /// licensed packages' JavaScript columns. Adding or removing one has the grids rebuild their
    /// column sets (<see cref="ColumnDefsFactory.Reset"/>).
    /// </summary>
    public static class UserDataManager
    {
        private static readonly object gate = new object();
        private static List<UserColumnDef> columns = new List<UserColumnDef>();

        /// <summary>The added columns, in the order they were added.</summary>
        public static IReadOnlyList<UserColumnDef> TypeDefaultColumns
        {
            get
            {
                lock (gate)
                    return columns;
            }
        }

        /// <summary>Adds a column, in place of one of the same name.</summary>
        public static void AddColumn(UserColumnDef column)
        {
            if (column == null)
                throw new ArgumentNullException(nameof(column));
            lock (gate)
            {
                var updated = columns.Where(c => !string.Equals(c.Name, column.Name, StringComparison.OrdinalIgnoreCase)).ToList();
                updated.Add(column);
                columns = updated;
            }
            ColumnDefsFactory.Reset();
        }

        public static bool RemoveColumn(string name)
        {
            bool removed;
            lock (gate)
            {
                var updated = columns.Where(c => !string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
                removed = updated.Count != columns.Count;
                columns = updated;
            }
            if (removed)
                ColumnDefsFactory.Reset();
            return removed;
        }
    }
}
