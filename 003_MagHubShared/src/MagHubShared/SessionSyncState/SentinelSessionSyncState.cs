using MagHubShared.Consts;
using Seldevel.PacketGenerator;

namespace MagHubShared.SessionSyncState
{
    /// <summary>
    /// A sentinel session's sync state together with the trace settings the hub holds for it
    /// (interval, configuration, running or paused), so the sentinel can follow changes made
    /// from a Magneto.
    /// </summary>
    public class SentinelSessionSyncState : ISessionSyncState
    {
        public long SessionID { get; set; }

        public string SessionUniqueID { get; set; }

        public long LastHostUpdateID { get; set; }

        public long LastRouteID { get; set; }

        public long LastSampleSetID { get; set; }

        public long LastCommentUpdateID { get; set; }

        public long LastExceptionBundleID { get; set; }

        /// <summary>Milliseconds; 0 when unchanged.</summary>
        public long TraceInterval { get; set; }

        public string ConfigurationID { get; set; }

        public string ConfigurationJSON { get; set; }

        public GenericPacketType GenericPacketType { get; set; }

        public TraceStatusEnum TraceStatus { get; set; }
    }
}
