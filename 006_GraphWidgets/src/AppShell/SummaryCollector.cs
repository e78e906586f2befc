using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevel.Controller;
using TraceWindows;

namespace AppShell
{
    /// <summary>
    /// The application's way of creating (or finding) the collector of a session, with the windows that
    /// show it; handed to the licence service at launch (AppDelegate.CreateCollectorAsync).
    /// </summary>
    public delegate Task<ICollector> SummaryCollector(string sessionId, List<TraceWindowController2> matchedWindows);
}
