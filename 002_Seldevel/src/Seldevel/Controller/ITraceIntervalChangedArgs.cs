/*
 * Reports a collector's new trace interval as a TimeSpan, keyed by the collector ID.
 */
using Remoting;
using System;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ITraceIntervalChangedArgs
    {
        [Member(1)]
        TimeSpan Interval { get; set; }
        [Member(2)]
        string CollectorID { get; set; }
    }
}
