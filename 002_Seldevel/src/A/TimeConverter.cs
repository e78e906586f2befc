using System;

namespace A
{
    /// <summary>Comparable forms of times for sorting lists.</summary>
    public static class TimeConverter
    {
        /// <summary>An optional span as ticks; a missing one sorts first.</summary>
        public static long B(TimeSpan? span)
        {
            return span.HasValue ? span.Value.Ticks : long.MinValue;
        }
    }
}
