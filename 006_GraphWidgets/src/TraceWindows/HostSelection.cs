using Seldevel.Model;

namespace TraceWindows
{
    /// <summary>
    /// A choice of a window's configuration menu: the id and name of the configuration chosen, and
    /// the host it applies to, if any. The trace window calls it <c>HostMenuItem</c>, the summary
    /// window and the application <c>ConfigurationSelection</c>.
    /// </summary>
    public class HostSelection
    {
        public HostSelection()
        {
        }

        public HostSelection(string id, IHost host = null)
        {
            Id = id;
            Host = host;
        }

        /// <summary>The id of the configuration chosen.</summary>
        public string Id { get; set; }

        /// <summary>The configuration's name as the menu shows it.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>The host the choice applies to (null for a configuration of the whole window).</summary>
        public IHost Host { get; set; }

        public string GetId() => Id;

        public string a() => GetId();

        public IHost GetHost() => Host;

        public override string ToString() => Name ?? Id ?? string.Empty;
    }
}
