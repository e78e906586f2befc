using System;
using System.Net;

namespace Seldevel.Controller
{
    /// <summary>A collector's target host got a new address (dynamic DNS).</summary>
    public class TargetHostChangedArgs : ITargetHostChangedArgs
    {
        public string CollectorID { get; set; }

        public int HostID { get; set; }

        public IPAddress IPAddress { get; set; }
    }
}
