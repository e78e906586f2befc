using System;
using System.Net;

namespace Seldevel.Controller
{
    /// <summary>A collector's trace interval changed.</summary>
    public class TraceIntervalChangedArgs : ITraceIntervalChangedArgs
    {
        public TimeSpan Interval { get; set; }

        public string CollectorID { get; set; }
    }
}
