/*
 * What a trace-graph row request lists: one target's hops, a summary's targets, an agent's
 * sessions, or a live-share link that resolves to one of those.
 */
namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public enum ListType
    {
        Target,
        Summary,
        AgentSummary,
        LiveShareList
    }
}
