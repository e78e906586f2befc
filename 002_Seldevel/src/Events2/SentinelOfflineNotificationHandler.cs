/*
 * Void callback that receives the sentinel offline notification arguments as its one parameter.
 */
using Seldevel.Controller;

namespace Events2;

public delegate void SentinelOfflineNotificationHandler(ISentinelOfflineNotificationArgs args);
