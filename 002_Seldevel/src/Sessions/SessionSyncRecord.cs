/*
 * Implements ISessionSyncState as a plain data holder: each public property reads or writes its
 * own backing field with no checks, so any value given, including a null key or negative cursor,
 * is stored as is.
 */
using Remoting;
using Seldevel.Persistence;

namespace Sessions {
[ConstructClass(ConstructType.FirstInstanceOnly)]
public partial class SessionSyncRecord : MagHubShared.SessionSyncState.ISessionSyncState {
/// <summary>
/// The fields are independent: nothing here keeps the pending version at or above the last version,
/// or keeps the read, write and acknowledgement cursors in any order.
/// </summary>
long lastSyncVersion;
long pendingSyncVersion;
string sessionKey;
long serverVersion;
long clientVersion;
long readCursor;
long writeCursor;
long ackCursor;
public long LastSyncVersion { get { return lastSyncVersion; } set { lastSyncVersion = value; } }
public long PendingSyncVersion { get { return pendingSyncVersion; } set { pendingSyncVersion = value; } }
public string SessionKey { get { return sessionKey; } set { sessionKey = value; } }
public long ServerVersion { get { return serverVersion; } set { serverVersion = value; } }
public long ClientVersion { get { return clientVersion; } set { clientVersion = value; } }
public long ReadCursor { get { return readCursor; } set { readCursor = value; } }
public long WriteCursor { get { return writeCursor; } set { writeCursor = value; } }
public long AckCursor { get { return ackCursor; } set { ackCursor = value; } }
}
}
