using System.Linq;
using CacheEntries;
using Seldevel.Model;

namespace e
{
    /// <summary>
    /// What an import fills: a session's name, its hosts and its cache of routes, samples and
    /// comments (the profiler).
    /// </summary>
    public class Project
    {
        private string name;
        private readonly Hosts hosts;
        private readonly Profiler context;

        public Project(Hosts hosts, Profiler context)
        {
            this.hosts = hosts;
            this.context = context;
        }

        public string GetName() => name;

        public void SetName(string value) => name = value;

        public Hosts GetHosts() => hosts;

        public Profiler GetContext() => context;

        /// <summary>The ids of the hosts the project's routes pass through.</summary>
        public int[] GetHostIDs()
        {
            return context.GetItems().GetAll()
                .SelectMany(route => route.GetHops().GetHostIDs())
                .Distinct()
                .ToArray();
        }
    }
}
