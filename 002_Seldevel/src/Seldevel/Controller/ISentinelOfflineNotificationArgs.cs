/*
 * Tells that a sentinel went offline, naming the sentinel and the session by long IDs, with a
 * message and whether the sentinel is configured.
 */
using Remoting;
using System;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ISentinelOfflineNotificationArgs
    {
        [Member(1)]
        long SentinelID { get; set; }

        [Member(2)]
        long SessionID { get; set; }

        [Member(3)]
        string Message { get; set; }

        [Member(4)]
        Boolean IsConfigured { get; set; }
    }
}
