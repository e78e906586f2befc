using App.Common;
using CacheEntries;
using Callbacks;
using Seldevel.Controller;
using Seldevel.Model;

namespace GraphWidgets
{
    /// <summary>
    /// The short names the summary window uses on its summary and on a row's collector.
    /// </summary>
    internal static class SummaryWindowNames
    {
        /// <summary>Adds a handler of the summary's changes (hosts added or removed).</summary>
        public static void A(this ISummary summary, HostAddedHandler handler) => summary.SummaryChangedAsync += handler;

        /// <summary>Removes a handler added with A.</summary>
        public static void a(this ISummary summary, HostAddedHandler handler) => summary.SummaryChangedAsync -= handler;

        /// <summary>The collector's own id, as the summary names its entries.</summary>
        public static string C(this ICollector collector) => collector.CollectorID;

        /// <summary>The agent (sentinel) the collector runs on; empty for a local collector.</summary>
        public static string c(this ICollector collector) => collector.GetSentinelName();

        /// <summary>The target text the collector was started with (the control panel shows it).</summary>
        public static string D(this ICollector collector) => collector.GetOriginalTargetWithAlias();

        /// <summary>The name of the collector's target, for messages.</summary>
        public static string E(this ICollector collector)
        {
            IHost host = collector.GetTargetHost();
            string name = host?.PreferredName;
            return string.IsNullOrEmpty(name) ? collector.GetOriginalTargetWithAlias() : name;
        }

        /// <summary>The host whose graph the host settings keep (compared with a row's host).</summary>
        public static IHost C(this HostLatencyTracker graph) => graph.Host;

        /// <summary>Shows the row item in the button cell again (after the entry's address changed).</summary>
        public static void A(this ButtonCell cell, TraceRow row) => cell.ShowRow(row);
    }
}
