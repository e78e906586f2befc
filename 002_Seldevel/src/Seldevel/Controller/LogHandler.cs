using System;
using System.Diagnostics;

namespace Seldevel.Controller
{
    /// <summary>
    /// The hub service's program log (trace output).
    /// </summary>
    public static class LogHandler
    {
        public static void LogProgramMessage(string message)
        {
            Trace.WriteLine(message, nameof(MagHubService));
        }

        public static void LogException(Exception ex)
        {
            Trace.WriteLine(ex.ToString(), nameof(MagHubService));
        }
    }
}
