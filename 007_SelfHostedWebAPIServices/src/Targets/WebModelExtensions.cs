using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using SharedWebAPI;

namespace Targets
{
    /// <summary>
    /// The names the web data service uses on the engine's collectors, hosts, summaries and stored
    /// sessions, joined to what those contracts have.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class WebModelExtensions
    {
        extension(ICollector collector)
        {
            /// <summary>The collector's web ID: its session ID.</summary>
            public string ID => collector.SessionID;

            public string OriginalTargetWithAlias => collector.GetOriginalTargetWithAlias();

            /// <summary>The hosts the collector traces (its machines), hop by hop.</summary>
            public IEnumerable<IHost> Machines => (collector.GetHosts(collector.GetHostIDs() ?? new int[0]) ?? new IHost[0]).Where(h => h != null);

            /// <summary>The host ID of the collector's target.</summary>
            public int TargetMachineID => collector.GetTargetHost()?.HostID ?? -1;
        }

        /// <summary>The collector's web ID: its session ID.</summary>
        public static string GetID(this ICollector collector) => collector.SessionID;

        public static string GetSentinelID(this ICollector collector) => collector.SentinelID;

        /// <summary>
        /// The hub agent (sentinel) the collector traces on, 0 for a local one: what a restart
        /// (ResetAndRestart) hands on as the agent of the new trace, so the trace stays where it ran.
        /// </summary>
        public static long GetTraceLimit(this ICollector collector) => collector.HubSentinelID;

        /// <summary>The collector's target host (its host ID names the target in a summary).</summary>
        public static IHost GetHostInfo(this ICollector collector) => collector.GetTargetHost();

        /// <summary>The collector's ID, as summaries name the trace a host comes from.</summary>
        public static string GetTarget(this ICollector collector) => collector.CollectorID;

        /// <summary>Switches the collector to tracing its final hop only (the range is when the switch was asked for).</summary>
        public static Task TraceFinalHopOnly(this ICollector collector, DateTime start, DateTime end)
        {
            return collector.AdjustRouteAsync(false);
        }

        /// <summary>Writes the collector's hosts and samples to the store.</summary>
        public static Task PersistAll(this ICollector collector)
        {
            return collector.PersistEntitiesAsync(null);
        }

        /// <summary>The hosts of the collector's current route, each knowing whether it is the final hop.</summary>
        public static IEnumerable<RuntimeHost> GetCurrentHosts(this ICollector collector)
        {
            return collector.Machines.Select(h => new RuntimeHost(collector, h)).ToList();
        }

        /// <summary>Stops the trace and starts it again.</summary>
        public static async Task RestartTrace(this ICollector collector)
        {
            await collector.PauseAsync();
            await collector.StartAsync();
        }

        /// <summary>
        /// The caller has no permission on this collector: it is taken out of the caller's reach
        /// (the call is refused, as the web client treats a 401).
        /// </summary>
        public static void RemoveDueToLackingPermission(this ICollector collector)
        {
            throw new MainStructures.UnauthorizedException("No permission for session " + collector.SessionID);
        }

        extension(IHost host)
        {
            /// <summary>The host as the engine shares it between traces (the host itself when it is no runtime view).</summary>
            public IHost SharedHost => host is RuntimeHost runtime ? runtime.SharedHost : host;

            public int SessionMachineID => host.HostID;
        }

        extension(ISummary summary)
        {
            /// <summary>The summary's number (stable, from its unique ID); SummaryNumbers.Find gives the summary back.</summary>
            public long ID => SummaryNumbers.NumberOf(summary.UniqueID);

            /// <summary>The summary's local (unique) ID.</summary>
            public string Id => summary.UniqueID;
        }

        /// <summary>True for a summary the ping server knows (it has a unique ID and a host list).</summary>
        public static bool IsValid(this ISummary summary) => summary != null && !string.IsNullOrEmpty(summary.UniqueID) && summary.Hosts != null;

        public static string GetConfigID(this ISummary summary) => summary.ConfigurationID;

        /// <summary>Adds a host of a collector to the summary.</summary>
        public static Task A(this ISummary summary, string collectorID, int hostID) => summary.AddHostAsync(collectorID, hostID);

        extension(ISummaryItem item)
        {
            /// <summary>The collector the entry's host comes from.</summary>
            public string CollectorUniqueID => item.CollectorID;
        }

        extension(ISessionSnapshot session)
        {
            public string UniqueID => session.SessionID;

            /// <summary>The session's sections: one per traced module (its target).</summary>
            public SessionSections Sections => new SessionSections(session);
        }

        /// <summary>Loads a trace file as a new session whose collector gets the given ID; gives the collector ID.</summary>
        public static Task<string> LoadPP2Async(this IPingServer ping, byte[] fileBytes, string serialNumberOverride)
        {
            return ping.LoadPP2Async(fileBytes, serialNumberOverride, 0, true, serialNumberOverride, null);
        }
    }

    /// <summary>A stored session's sections (traced modules).</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SessionSections
    {
        public SessionSections(ISessionSnapshot session)
        {
            Sections = new List<SessionSection>();
            if (!string.IsNullOrEmpty(session?.Target))
                Sections.Add(new SessionSection { Module = session.Target });
        }

        public List<SessionSection> Sections { get; }
    }

    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SessionSection
    {
        public string Module { get; set; }
    }

    /// <summary>
    /// Summary numbers: a summary's number is taken from its unique ID (the first bytes of its
    /// SHA-256, positive), so it stays the same across runs and leads back to the summary.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class SummaryNumbers
    {
        public static long NumberOf(string uniqueID)
        {
            if (string.IsNullOrEmpty(uniqueID))
                return 0;
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(uniqueID));
            long number = 0;
            for (int i = 0; i < 6; i++)
                number = (number << 8) | hash[i];
            return number == 0 ? 1 : number;
        }

        /// <summary>The unique ID among <paramref name="uniqueIDs"/> whose number is <paramref name="number"/>; null when none.</summary>
        public static string Find(long number, IEnumerable<string> uniqueIDs)
        {
            return uniqueIDs?.FirstOrDefault(id => NumberOf(id) == number);
        }
    }
}
