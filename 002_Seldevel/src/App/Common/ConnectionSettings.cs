using System;
using System.Reflection;

namespace App.Common
{
    /// <summary>
    /// What HostMonitor reports when a host's tracker is added (IsActive) or removed: the tracker,
    /// the collector ID it belongs to (Label) and the host's ID (RetryCount).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class ConnectionSettings
    {
        private HostLatencyTracker route;
        private string label;
        private int retryCount;
        private bool isActive;

        public HostLatencyTracker GetRoute() => route;

        public void SetRoute(HostLatencyTracker value) => route = value;

        public string GetLabel() => label;

        public void SetLabel(string value) => label = value;

        public int GetRetryCount() => retryCount;

        public void SetRetryCount(int value) => retryCount = value;

        public bool GetIsActive() => isActive;

        public void SetIsActive(bool value) => isActive = value;
    }
}
