using Seldevel.Controller;

namespace App.Common
{
    /// <summary>The names the grid's row menus use for a row's collector and address.</summary>
    public partial class GridRow
    {
        /// <summary>The trace session (collector) the row belongs to.</summary>
        public ICollector Session => collector;

        /// <summary>The row's address as shown and copied.</summary>
        public string AddressText => IpAddressText();
    }
}
