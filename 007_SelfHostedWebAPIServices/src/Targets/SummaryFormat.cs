namespace Targets
{
    /// <summary>Whether a web summary ID names a summary or an agent (all of an agent's sessions).</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public enum SummaryFormat
    {
        Summary,
        Agent
    }
}
