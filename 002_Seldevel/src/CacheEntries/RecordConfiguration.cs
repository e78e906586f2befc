using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Licensing;
using Seldevel.Model;

namespace CacheEntries
{
    /// <summary>
    /// The columns of a grid in their default order, with the statistic definitions the collectors compute for
    /// them. The engine calls it ColumnDefCollection, the application ColumnSet; ColumnDefsFactory builds it.
    /// </summary>
    public class RecordConfiguration : List<ColumnDef>
    {
        private ColumnDef defaultColumn;

        public RecordConfiguration(GridType gridType, IEnumerable<ColumnDef> columns)
            : base(columns ?? Enumerable.Empty<ColumnDef>())
        {
            GridType = gridType;
        }

        public GridType GridType { get; }

        /// <summary>The statistic definitions the rows' statistics are read with.</summary>
        public HostInfo CUA { get; set; }

        public HostInfo StatDefinitions
        {
            get => CUA;
            set => CUA = value;
        }

        public HostInfo StatDefs => CUA;

        public static RecordConfiguration Create(GridType gridType, LicenseStatusMode mode, bool isMagnetoEnabled, IEnumerable<ColumnDef> customColumns)
        {
            return ColumnDefsFactory.A(gridType, mode, isMagnetoEnabled, customColumns);
        }

        /// <summary>The column a new grid is sorted by: the one set, else the first visible column.</summary>
        public ColumnDef GetDefaultColumn() => defaultColumn ?? this.FirstOrDefault(c => c.Visible);

        public ColumnDef b() => GetDefaultColumn();

        public void SetDefaultColumn(ColumnDef column) => defaultColumn = column;

        public ColumnDef FindColumn(string name)
        {
            return this.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
