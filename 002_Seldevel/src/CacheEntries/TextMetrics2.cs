using Seldevel.Model;

namespace CacheEntries
{
    /// <summary>
    /// An optomized calculator to get a column's value from a row.
    /// </summary>
    public interface TextMetrics2
    {
        /// <summary>
        /// Calculates the value of a given column for the current row.
        /// </summary>
        /// <param name="c"><see cref="ColumnDef"/> for this calculated column</param>
        /// <param name="r">The row index</param>
        float Calculate(ColumnDef c, string r);
    }
}
