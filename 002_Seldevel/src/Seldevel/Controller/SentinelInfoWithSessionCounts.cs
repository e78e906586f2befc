using System.Reflection;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    public class SentinelInfoWithSessionCounts : ISentinelInfoWithSessionCounts
    {
        public int AllSessions { get; set; }

        public int AssociatedSessions { get; set; }

        public ClientSentinelInfo Info { get; set; }
    }
}
