namespace App.Common
{
    /// <summary>
    /// The tracker as the trace and summary windows use it: the hop number of its host (see HostLatencyTracker.HostMonitor.cs
    /// for the label, active and range members they share with the host monitor).
    /// </summary>
    public partial class HostLatencyTracker
    {
        /// <summary>The hop number of the host on the route.</summary>
        public int GetHopNumber() => e();
    }
}
