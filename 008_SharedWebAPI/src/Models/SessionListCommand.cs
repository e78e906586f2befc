namespace SharedWebAPI.Models
{
    /// <summary>A command from the web session list applied to the listed session IDs.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SessionListCommand
    {
        public SessionListCommandType Type { get; set; }
        public string[] IDs { get; set; }
    }
}
