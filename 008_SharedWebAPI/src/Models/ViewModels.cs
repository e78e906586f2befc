/*
 * Enumerations naming a live share link's target kind, a session-list command's action and a
 * result table's columns.
 */
namespace SharedWebAPI.Models
{
    using System.Reflection;
    using Remoting;

    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public enum LiveShareType
    {
        /// <summary>
        /// None takes value 0, so it is the default of an unset LiveShareType.
        /// </summary>
        None,
        Summary,
        Agent,
        Target,
        Incident
    }
    [Obfuscation(ApplyToMembers = true)]
    public enum SessionListCommandType
    {
        OPEN,
        DELETE,
        EXPORT
    }
    [Obfuscation(ApplyToMembers = true)]
    public enum WebColumnType
    {
        Hop,
        ErrCount,
        PacketLoss,
        IPAddress,
        DNSName,
        Avg,
        Min,
        Max,
        Cur,
        Graph,
        User,
        Agent,
        RouteLength,

    }
}
