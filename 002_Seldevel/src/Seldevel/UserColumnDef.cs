using System;
using System.Globalization;
using App.Common;
using Seldevel.Model;

namespace Seldevel
{
    /// <summary>
    /// A column added to the default ones of the grids (<see cref="Common.UserDataManager.TypeDefaultColumns"/>):
    /// a column whose value for a host is worked out from the host's statistics or data.
    /// </summary>
    public abstract class UserColumnDef : ColumnDef
    {
        protected UserColumnDef(string name, string caption, ColumnAlignment align, double width)
            : base(name, caption, align, width)
        {
        }

        /// <summary>The column's value for a host's statistics, converted to <typeparamref name="T"/>.</summary>
        public T GetValue<T>(IRouteHostStat stats)
        {
            object value = stats == null ? null : Evaluate(stats);
            if (value == null)
                return default(T);
            if (value is T typed)
                return typed;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return default(T);
            }
            catch (InvalidCastException)
            {
                return default(T);
            }
        }

        /// <summary>The column's value for a host's statistics; null when it has none.</summary>
        protected abstract object Evaluate(IRouteHostStat stats);

        public override string GetDisplayText(GridRow row)
        {
            IRouteHostStat stat = row?.GetStat();
            object value = stat == null ? null : Evaluate(stat);
            if (value is double d)
                return double.IsNaN(d) ? string.Empty : d.ToString("0.##", CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }
    }
}
