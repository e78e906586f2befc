using System.Collections.Generic;
using System.Threading.Tasks;
using Events2;
using Seldevel.Alerts;
using Seldevel.Controller;

namespace Collector
{
    // Models the logged entries of the Alert system, each correlated with the target name of its collector, for reading in the Web UI
    public partial class AlertLogSnapshot : AlertLogModelBase
    {
        private readonly IList<AlertLogEntryModel> entries = new List<AlertLogEntryModel>();

        private AlertLogSnapshot()
        {
        }

        public IEnumerable<AlertLogEntryModel> GetEntries()
        {
            return entries;
        }

        public static async Task<AlertLogSnapshot> LoadAsync(IAlertSystem alertSystem, IPingServer pingServer)
        {
            var snapshot = new AlertLogSnapshot();

            var alertLogEntries = await alertSystem.GetAlertLogEntriesAsync();

            // Correlate sessionIDs with Collector target names for each model
            var sessionIDToTargetMap = new Dictionary<string, ICollector>();
            foreach (var alertLogEntry in alertLogEntries)
            {
                ICollector collector;
                if (sessionIDToTargetMap.ContainsKey(alertLogEntry.SessionID))
                {
                    collector = sessionIDToTargetMap[alertLogEntry.SessionID];
                }
                else
                {
                    var collectorID = await pingServer.GetCollectorIDBySessionIDAsync(alertLogEntry.SessionID);
                    collector = await pingServer.GetCollectorByIDAsync(collectorID);
                    if (collector == null)
                    {
                        // If no collector is loaded for the session then load the session first
                        var collectorSessionID = await pingServer.LoadSessionAsync(alertLogEntry.SessionID);
                        collector = await pingServer.GetCollectorByIDAsync(collectorSessionID);
                    }
                    sessionIDToTargetMap.Add(alertLogEntry.SessionID, collector);
                }
                var model = new AlertLogEntryModel(alertLogEntry, collector?.TargetHost?.FullDisplayName ?? "Unknown");
                snapshot.entries.Add(model);
            }

            return snapshot;
        }
    }
}
