using Newtonsoft.Json.Linq;

namespace Seldevel.Model
{
    /// <summary>The application's names for a JavaScript (metric) column's definition.</summary>
    public static class ColumnDefJsMetric
    {
        /// <summary>The column's metric definition: a new column is built from it for each grid.</summary>
        public static JObject Metric(this Seldevel.ColumnDefJs column) => column.JsonDef;
    }
}
