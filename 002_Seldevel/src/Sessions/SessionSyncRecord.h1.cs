/*
 * The other half of SessionSyncRecord: the per-kind last IDs of ISessionSyncState and the setters
 * PingServerService uses to fill a record from a hub's sync state. The collector ID is kept as the
 * record's session key.
 */
namespace Sessions {
public partial class SessionSyncRecord {
public long LastHostUpdateID { get; set; }
public long LastRouteID { get; set; }
public long LastSampleSetID { get; set; }
public long LastCommentUpdateID { get; set; }
public long LastExceptionBundleID { get; set; }
public void SetCollectorId(string collectorId) { SessionKey = collectorId; }
public void SetLastRouteId(long id) { LastRouteID = id; }
public void SetLastCommentUpdateId(long id) { LastCommentUpdateID = id; }
public void SetLastExceptionBundleId(long id) { LastExceptionBundleID = id; }
public void SetLastHostUpdateId(long id) { LastHostUpdateID = id; }
public void SetLastSampleSetId(long id) { LastSampleSetID = id; }
}
}
