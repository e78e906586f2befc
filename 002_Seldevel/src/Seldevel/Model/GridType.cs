/*
 * Flag set of grid kinds. The aliases of 1 and 2 cannot be told apart by value, and Summary |
 * PingResultsRotated is 6.
 */
using System;
using System.Reflection;

namespace Seldevel.Model
{
    [Flags]
    [Obfuscation(ApplyToMembers = true)]
    public enum GridType
    {
        None = 0, SingleTarget = 1, Summary = 2, Trace = SingleTarget, Main = SingleTarget, TimeGraph = SingleTarget, Detail = SingleTarget, Latency = SingleTarget, Status = Summary, PingResultsRotated = 4, TraceGraphRotated = 8, SessionStatistics = 16, SessionSummaryHistory = 32
    }
}
