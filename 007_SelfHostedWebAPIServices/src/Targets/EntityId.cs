using System;

namespace Targets
{
    /// <summary>
    /// A web ID of a session, or of one host (hop) in a session: "session" or "session:host".
    /// A() is the session part, a() the host part (null when absent), B()/ToIdString() the
    /// whole ID again.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class EntityId
    {
        public const char Separator = ':';

        public string SessionID { get; }
        public int? HostID { get; }

        public EntityId(string sessionID, int? hostID)
        {
            SessionID = sessionID;
            HostID = hostID;
        }

        /// <summary>Parses a web ID; a host part that is not a number is left out.</summary>
        public static EntityId A(string webId)
        {
            if (string.IsNullOrEmpty(webId))
                return new EntityId(webId, null);
            int at = webId.LastIndexOf(Separator);
            if (at > 0 && int.TryParse(webId.Substring(at + 1), out int host))
                return new EntityId(webId.Substring(0, at), host);
            return new EntityId(at > 0 ? webId.Substring(0, at) : webId, null);
        }

        public string A() => SessionID;

        /// <summary>The ping server's name for the same id (collector and host).</summary>
        public static EntityId Parse(string id) => A(id);

        public string GetCollectorId() => SessionID;

        public int? GetHostId() => HostID;

        public int? a() => HostID;

        public string B() => ToIdString();

        public string ToIdString() => HostID.HasValue ? SessionID + Separator + HostID.Value : SessionID;

        public object GetValue() => ToIdString();

        public override string ToString() => ToIdString();
    }
}
