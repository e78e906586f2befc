/*
 * List of trace messages that records its creation timestamp, so ElapsedText reports the
 * milliseconds since creation, formatted through a table string.
 */
using System.Collections.Generic;
using System.Diagnostics;
using App.Strings;

namespace CacheEntries
{
    internal class TraceLog : List<string>
    {
        internal string ElapsedText()
        {
            return ((Stopwatch.GetTimestamp() - startTimestamp) * 100000.0 / (Stopwatch.Frequency *100)).ToString(StringTable.GetString472());
        }
        internal long startTimestamp = Stopwatch.GetTimestamp();
    }
}
