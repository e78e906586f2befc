global using TimelineChange = App.Common.ConnectionSettings;

using System;
using App.Common;

namespace TraceWindows
{
	/// <summary>
	/// The trace window's names for members of the session's monitors: the time line (the host graphs, a
	/// <see cref="HostMonitor"/>) reports a host graph added or removed as a <c>TimelineChange</c>
	/// (<see cref="ConnectionSettings"/>); the grid's update throttle is the <see cref="RouteMonitor"/>'s
	/// interval between update batches.
	/// </summary>
	public static class TraceWindowTimelineNames
	{
		public static void AddChangedHandler(this HostMonitor timeline, Action<TimelineChange> handler) => timeline.AddCollectorChanged(handler);

		public static void RemoveChangedHandler(this HostMonitor timeline, Action<TimelineChange> handler) => timeline.RemoveCollectorChanged(handler);

		public static void SetUpdateThrottle(this RouteMonitor grid, TimeSpan throttle) => grid.SetInterval(throttle);
	}
}
