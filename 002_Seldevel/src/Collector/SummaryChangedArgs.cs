using Seldevel.Model;

namespace Collector
{
    /// <summary>
    /// The change a summary reports: the summary id (its note), the kind of change, the collector id
    /// (its title) and the host id (its version).
    /// </summary>
    public class SummaryChangedArgs : ISummaryChangedEventArgs
    {
        public string SummaryID { get; set; }

        public SummaryChangeType ChangeType { get; set; }

        public string CollectorID { get; set; }

        public int HostID { get; set; }

        public void SetNote(string summaryId) => SummaryID = summaryId;

        public void SetChangeType(SummaryChangeType changeType) => ChangeType = changeType;

        public void SetTitle(string collectorId) => CollectorID = collectorId;

        public void SetVersion(int hostId) => HostID = hostId;
    }
}
