using Seldevel.Model;

namespace TraceWindows
{
    /// <summary>
    /// A choice made in a window's control panel menu (a configuration, or a host): the id of the
    /// configuration chosen and the host it applies to, if any. The trace window calls it
    /// <c>HostMenuItem</c>, the summary window <c>ConfigurationSelection</c>.
    /// </summary>
    public class HostSelection
    {
        private readonly string id;
        private readonly IHost host;

        public HostSelection(string id, IHost host = null)
        {
            this.id = id;
            this.host = host;
        }

        /// <summary>The id of the configuration chosen.</summary>
        public string GetId() => id;

        public string a() => GetId();

        /// <summary>The host the choice applies to (null for a configuration of the whole window).</summary>
        public IHost GetHost() => host;

        public override string ToString() => id ?? string.Empty;
    }
}
