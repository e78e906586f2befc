namespace MagHubShared.SessionSyncState
{
    /// <summary>
    /// How far a Magneto holds a session it watches.
    /// </summary>
    public class MagnetoSessionSyncState : ISessionSyncState
    {
        public long LastHostUpdateID { get; set; }

        public long LastRouteID { get; set; }

        public long LastSampleSetID { get; set; }

        public long LastCommentUpdateID { get; set; }

        public long LastExceptionBundleID { get; set; }
    }
}
