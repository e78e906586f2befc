namespace Seldevel.Controller
{
    /// <summary>Short questions about a collector as the trace window asks them.</summary>
    public static class CollectorG7Extensions
    {
        /// <summary>Whether the collector is newly created (never started, so it holds no data yet).</summary>
        public static bool IsNew(this ICollector collector) => collector.GetStatus() == CollectorStatus.Created;
    }
}
