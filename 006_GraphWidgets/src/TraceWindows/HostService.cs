// The trace window's host service is the session's App.Common.HostMonitor (the hosts shown in the time
// graph, one HostLatencyTracker each); the window code calls it by the names below.
global using HostService = App.Common.HostMonitor;
global using AxisTickCalculator = App.Common.HostLatencyTracker;
global using HostValidator = App.Common.HostFilter;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using App.Common;
using Seldevel.Model;

namespace TraceWindows
{
    /// <summary>
    /// The names the windows, menus and grids use for the host service's work: add, find, remove and
    /// toggle a host's time graph, the filter that allows a host, the sample count source, the focus time.
    /// </summary>
    public static class HostServiceExtensions
    {
        private static readonly ConditionalWeakTable<HostLatencyTracker, StrongBox<bool>> selection = new ConditionalWeakTable<HostLatencyTracker, StrongBox<bool>>();

        /// <summary>Shows the host's time graph (the tracker is made when the filter allows it).</summary>
        public static Task<HostLatencyTracker> AddHostAsync(this HostMonitor service, IHost host, string collectorId)
            => service.GetHostAsync(host, collectorId);

        public static Task<HostLatencyTracker> StartTracingAsync(this HostMonitor service, IHost host, string collectorId)
            => service.GetHostAsync(host, collectorId);

        public static void StopTracing(this HostMonitor service, int hostId, string collectorId)
            => service.RemoveTraceById(hostId, collectorId);

        /// <summary>Shows the host's time graph, or hides it when it is shown.</summary>
        public static Task ConnectAsync(this HostMonitor service, IHost host, string collectorId)
            => service.EnsureHostAsync(host, collectorId);

        public static bool IsTracing(this HostMonitor service, TraceRow row)
            => row != null && row.Host() != null && service.ContainsHost(row.Host());

        public static HostLatencyTracker GetTickCalculator(this HostMonitor service, IHost host)
            => host == null ? null : service.GetTrace(host);

        public static int Count(this HostMonitor service) => service.GetHostCount();

        public static void SetCollectedCountProvider(this HostMonitor service, Func<int> provider)
            => service.SetSampleCountSource(provider ?? (() => 0));

        public static void SetHostValidator(this HostMonitor service, HostFilter validator)
            => service.SetFilter(validator ?? ((host, key) => true));

        /// <summary>Moves every time graph to the given time and span (the tracker given is not singled out).</summary>
        public static void FocusOn(this HostMonitor service, HostLatencyTracker tracker, DateTime time, TimeSpan period)
            => service.SetTraceTimeWithOffset(tracker, time, period);

        /// <summary>The time graphs shown, in the order the hosts were added.</summary>
        public static List<HostLatencyTracker> GetAlertTargetStyles(this HostMonitor service) => service.GetTraces().ToList();

        public static List<HostLatencyTracker> G(this HostMonitor service) => service.GetTraces().ToList();

        public static HostLatencyTracker A(this HostMonitor service, int hostId, string collectorId) => service.FindTrace(hostId, collectorId);

        public static HostLatencyTracker A(this HostMonitor service, IHost host) => host == null ? null : service.GetTrace(host);

        public static bool a(this HostMonitor service, int hostId, string collectorId) => service.HasTrace(hostId, collectorId);

        public static void B(this HostMonitor service, int hostId, string collectorId) => service.RemoveTraceById(hostId, collectorId);

        public static void B(this HostMonitor service, IHost host)
        {
            if (host != null)
                service.RemoveHost(host);
        }

        extension(HostLatencyTracker tracker)
        {
            /// <summary>The host the graph is of; a grid row with the same host stands for it.</summary>
            public IHost Coordinates => tracker.Host;

            /// <summary>The span of time the graph shows.</summary>
            public TimeScale TimeFrame => tracker.GetTimeScale();

            /// <summary>Whether the graph's row is selected in the grid.</summary>
            public bool Selected
            {
                get => selection.TryGetValue(tracker, out var box) && box.Value;
                set => selection.GetOrCreateValue(tracker).Value = value;
            }
        }

        extension(TraceRow row)
        {
            public IHost Coordinates => row.Host();
        }
    }
}
