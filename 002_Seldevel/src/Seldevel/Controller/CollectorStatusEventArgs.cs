using System;
using System.Net;

namespace Seldevel.Controller
{
    /// <summary>A collector's status changed (started, paused, closed); raised by the collector.</summary>
    public class CollectorStatusEventArgs : ICollectorStatusEventArgs
    {
        public string CollectorID { get; set; }

        public CollectorAction Action { get; set; }

        public CollectorStatus NewStatus { get; set; }

        public bool FirstTimeStarted { get; set; }
    }
}
