using Collector;
using MagHubShared.Messaging.SentinelConnectionManager;
using MagHubShared.SessionSyncState;

namespace Seldevel.Controller
{
    /// <summary>
    /// A collector this sentinel runs for the hub: its sync state, whether new data is sent
    /// (not while the hub connection is down), the data waiting to be sent, and how far the hub
    /// has acknowledged it.
    /// </summary>
    public class SentinelCollectorDataAndSubscriptions
    {
        public SentinelCollectorDataAndSubscriptions(CollectorService collector, SentinelSessionSyncState syncState)
        {
            Collector = collector;
            SyncState = syncState;
            Batcher = new SessionDataBatcher(syncState.SessionID, syncState.SessionUniqueID);
        }

        public CollectorService Collector { get; }

        public SentinelSessionSyncState SyncState { get; set; }

        public SessionDataBatcher Batcher { get; }

        public bool SendNewData { get; set; } = true;

        public long AckedLogPosition { get; set; }

        public long SendingLogPosition { get; set; }
    }
}
