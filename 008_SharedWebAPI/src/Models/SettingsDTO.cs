namespace SharedWebAPI.Models
{
    /// <summary>A configuration listed by ID and name (the web client's lower-case names).</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SettingsDTO
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
