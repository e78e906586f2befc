using Collector;

namespace CacheEntries
{
    /// <summary>
    /// Formats the value of a column as text.
    /// </summary>
    public delegate string ColumnTextFormatter(TextColumn column, App.Common.GridRow row);
}
