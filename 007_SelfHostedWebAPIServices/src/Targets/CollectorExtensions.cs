using Seldevel.Controller;
using Seldevel.Model;

namespace Targets
{
    /// <summary>The short names the web services use on a collector.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class CollectorExtensions
    {
        /// <summary>True when the collector traces the final hop only.</summary>
        public static bool A(this ICollector collector) => !collector.IsTracingToFullRoute();

        /// <summary>The collector's web ID (its session ID).</summary>
        public static string B(this ICollector collector) => collector.SessionID;

        /// <summary>The collector's own ID, as the ping server and summaries name it.</summary>
        public static string C(this ICollector collector) => collector.CollectorID;

        /// <summary>The collector's target host.</summary>
        public static IHost E(this ICollector collector) => collector.GetTargetHost();
    }
}
