using CacheEntries;
using Seldevel.Licensing;
using Seldevel.Model;

namespace AppShell
{
    /// <summary>
    /// Builds the column set of a grid for the licence edition and the cloud feature, bound to the
    /// engine's statistic definitions (as ServerConnection builds its target and summary columns).
    /// </summary>
    public static class GridFactory
    {
        public static ColumnSet Create(GridType gridType, LicenseStatusMode edition, bool isMagnetoEnabled, HostStatListViewModel statDefs)
        {
            var columns = ColumnDefsFactory.A(gridType, edition, isMagnetoEnabled, null);
            columns.CUA = statDefs;
            return columns;
        }
    }
}
