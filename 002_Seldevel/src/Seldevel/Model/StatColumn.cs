using System;
using System.Globalization;
using App.Common;

namespace Seldevel.Model
{
    /// <summary>
    /// A column showing one statistic of the time window (a hop count, a latency, a loss) and the typed key
    /// under which a row's statistics hold that value.
    /// </summary>
    public class StatColumn<T> : ColumnDef
    {
        public StatColumn(IHostStatDef definition, string name, string caption, ColumnAlignment align, double width, string format = null)
            : base(name, caption, align, width)
        {
            Definition = definition;
            Format = format;
        }

        /// <summary>The statistic's definition (its id and category) the collectors compute.</summary>
        public IHostStatDef Definition { get; }

        /// <summary>The numeric format of the text; null for the value's own text.</summary>
        public string Format { get; }

        public T GetValue(IRouteHostStat stat, T defaultValue = default(T))
        {
            return stat == null ? defaultValue : stat.GetValue(this, defaultValue);
        }

        public void SetValue(IRouteHostStat stat, T value) => stat.SetValue(this, value);

        public override string GetDisplayText(GridRow row)
        {
            IRouteHostStat stat = row?.GetStat();
            if (stat == null)
            {
                return string.Empty;
            }
            T value = GetValue(stat);
            if (value is float f && float.IsNaN(f))
            {
                return string.Empty;
            }
            if (value is double d && double.IsNaN(d))
            {
                return string.Empty;
            }
            if (Format != null && value is IFormattable formattable)
            {
                return formattable.ToString(Format, CultureInfo.CurrentCulture);
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        public override int Compare(GridRow x, GridRow y)
        {
            T a = GetValue(x?.GetStat());
            T b = GetValue(y?.GetStat());
            if (a is float fa && b is float fb)
            {
                return CompareValues(fa, fb);
            }
            if (a is IComparable ca)
            {
                return b == null ? -1 : ca.CompareTo(b);
            }
            return b == null ? 0 : 1;
        }
    }
}
