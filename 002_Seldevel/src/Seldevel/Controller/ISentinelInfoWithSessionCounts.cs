/*
 * Pairs one sentinel's ClientSentinelInfo with two session counts: all sessions, and those
 * associated with that sentinel.
 */
using Remoting;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ISentinelInfoWithSessionCounts
    {
        [Member(1)]
        int AllSessions { get;set; }

        [Member(2)]
        int AssociatedSessions { get; set; }

        [Member(3)]
        ClientSentinelInfo Info { get; set; }
    }
}
