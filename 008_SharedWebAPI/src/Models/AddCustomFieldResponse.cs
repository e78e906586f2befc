namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class AddCustomFieldResponse
    {
        public CustomAgentField Field { get; set; }
        public bool Success { get; set; }
    }
}
