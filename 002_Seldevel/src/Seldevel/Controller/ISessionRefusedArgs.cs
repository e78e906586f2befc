/*
 * Explains why a session was refused: session and sentinel IDs, a SessionRefusedReason, a text
 * message, and an int session limit that a handler can show with the reason.
 */
using MagHubShared.Messaging.Messages.SentinelMessages;
using Remoting;
using System.Reflection;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ISessionRefusedArgs
    {
        [Member(1)]
        long SessionID { get; set; }

        [Member(2)]
        long SentinelID { get; set; }

        [Member(3)]
        SessionRefusedReason Reason { get; set; }

        [Member(4)]
        string Message { get; set; }

        [Member(5)]
        int SessionLimit { get; set; }
    }
}
