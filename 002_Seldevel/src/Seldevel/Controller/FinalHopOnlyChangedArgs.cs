using System;
using System.Net;

namespace Seldevel.Controller
{
    /// <summary>A collector switched between tracing the full route and the final hop only.</summary>
    public class FinalHopOnlyChangedArgs : IFinalHopOnlyChangedArgs
    {
        public string CollectorID { get; set; }

        public bool FinalHopOnly { get; set; }
    }
}
