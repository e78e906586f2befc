namespace SharedWebAPI.Models
{
    /// <summary>A rendered settings screen: its HTML and its serialized traits.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ScreenDTO
    {
        public string html { get; set; }
        public string serializedTraits { get; set; }
    }
}
