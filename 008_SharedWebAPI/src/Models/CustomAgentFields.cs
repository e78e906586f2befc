using System.Collections.Generic;

namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class CustomAgentFields
    {
        public List<CustomAgentField> Fields { get; set; } = new List<CustomAgentField>();
    }
}
