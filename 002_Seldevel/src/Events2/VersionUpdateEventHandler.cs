/*
 * Void callback that receives an IRemotePayload instance as its only argument.
 */
using Events;

namespace Events2;

public delegate void VersionUpdateEventHandler(IRemotePayload host);
