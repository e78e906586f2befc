// The trace window's names for handler types the engine defines under other names.
global using CollectorStatusChangedHandler = Events2.StatusChangedHandler;
global using TraceIntervalChangedEventHandler = Events2.TraceIntervalChangedHandler;
global using SentinelOnlineStatusChangedHandler = Events2.MagnetoSentinelOnlineStatusChangedHandler;
global using TraceConfiguration = Seldevel.ViewModel.GraphTabViewModel;
global using BatchCompletedHandler = App.Common.BatchCompletedHandler;
global using TargetHostChangedHandler = Events2.TargetHostChangedHandler;
global using TargetSpec = Events.HostInfo;
global using HostTarget = Events.HostInfo;
global using DiscoveryServices = Apple.Interop.AsyncDnsResolver;
global using HostMenuItem = TraceWindows.HostSelection;
global using ConfigurationSelection = TraceWindows.HostSelection;

namespace TraceWindows
{
    /// <summary>An error of a window's session, handed to the window (it shows it).</summary>
    public delegate void ExceptionHandler(System.Exception exception);

    /// <summary>The session asks its window to select the grid row of host <paramref name="hostId"/> of <paramref name="target"/>.</summary>
    public delegate void HostSelectedHandler(string target, int hostId);
}
