using App.Common;
using Seldevel.Model;

namespace Seldevel
{
    /// <summary>
    /// A column the user added by name (the settings' custom column names): each host's text is the
    /// custom value the user set for it under the column's name on its collector.
    /// </summary>
    public class CustomValueColumnDef : UserColumnDef
    {
        public CustomValueColumnDef(string name)
            : base(name, name, ColumnAlignment.Left, 100d)
        {
        }

        /// <summary>Custom values are the host's own text, not worked out from its statistics.</summary>
        protected override object Evaluate(IRouteHostStat stats) => null;

        public override string GetDisplayText(GridRow row)
        {
            var host = row?.GetHost();
            var collector = row?.Collector();
            if (host == null || collector == null)
                return string.Empty;
            return collector.GetCustomValue(host.HostID, Name) ?? string.Empty;
        }
    }
}
