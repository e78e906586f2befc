namespace SharedWebAPI.Models
{
    /// <summary>The details shared by every grid list (target or summary) sent with its rows.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ListDetailsDTO
    {
        public string ConfigurationID { get; set; }
        public ListType ListType { get; set; }
        public bool Editable { get; set; }
        /// <summary>Display settings a live-share link forces on its viewers, as JSON.</summary>
        public string DisplaySnapshotJson { get; set; }
    }
}
