using System.Collections.Generic;

namespace SharedWebAPI.Models
{
    /// <summary>Settings edited in the web client: the configuration, its name and the changed values as JSON.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class WebChanges
    {
        public string ConfigurationID { get; set; }
        public string Name { get; set; }
        public string SettingsJson { get; set; }
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
    }
}
