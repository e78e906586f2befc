using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;

namespace Seldevel.Model
{
    /// <summary>Adding the columns shared by every grid to a grid's column set.</summary>
    public static class RecordConfigurationColumns
    {
        /// <summary>Adds the columns the grid does not have yet (by name), before its graph column if it has one.</summary>
        public static void SetColumns(this CacheEntries.RecordConfiguration grid, IEnumerable<ColumnDef> columns)
        {
            if (grid == null || columns == null)
                return;
            foreach (var column in columns)
            {
                if (column == null || grid.FindColumn(column.Name) != null)
                    continue;
                int graphIndex = grid.FindIndex(c => c is GraphColumnDef);
                if (graphIndex >= 0)
                    grid.Insert(graphIndex, column);
                else
                    grid.Add(column);
            }
        }
    }
}
