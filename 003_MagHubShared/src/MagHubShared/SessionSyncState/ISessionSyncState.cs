namespace MagHubShared.SessionSyncState
{
    /// <summary>
    /// How far one side holds a session's data: the last ID of each kind of record.
    /// </summary>
    public interface ISessionSyncState
    {
        long LastHostUpdateID { get; set; }

        long LastRouteID { get; set; }

        long LastSampleSetID { get; set; }

        long LastCommentUpdateID { get; set; }

        long LastExceptionBundleID { get; set; }
    }
}
