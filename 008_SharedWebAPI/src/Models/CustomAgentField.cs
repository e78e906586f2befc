namespace SharedWebAPI.Models
{
    /// <summary>A custom field shown for agents, with the action a save applies to it.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class CustomAgentField
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Action { get; set; }
    }
}
