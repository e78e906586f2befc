using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.Controller;

namespace Sessions
{
    /// <summary>
    /// The names the summary window and the application delegate use on a session's view model:
    /// loading a configuration by id, and finding the collector of a stored session among the
    /// collectors the view model shows.
    /// </summary>
    public abstract partial class MonitorContext
    {
        /// <summary>Loads the configuration <paramref name="configurationId"/> into the session (same as <see cref="SetConfigurationIdAsync"/>).</summary>
        public Task A(string configurationId) => SetConfigurationIdAsync(configurationId);

        /// <summary>The collectors this view model shows (a trace window's one, a summary's rows).</summary>
        protected virtual IEnumerable<ICollector> GetShownCollectors()
        {
            if (this is TraceSession trace && trace.HasCollector())
            {
                return new[] { trace.GetCollector() };
            }
            return Enumerable.Empty<ICollector>();
        }

        /// <summary>
        /// Whether the view model shows the collector of session <paramref name="sessionId"/>; when it
        /// does, <paramref name="collector"/> is set to it.
        /// </summary>
        public bool TryMatchSession(string sessionId, ref ICollector collector)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                return false;
            }
            ICollector found = GetShownCollectors().FirstOrDefault(c => c != null && string.Equals(c.SessionID, sessionId, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                return false;
            }
            collector = found;
            return true;
        }
    }
}
