namespace SharedWebAPI.Models
{
    /// <summary>A traced host (hop) as the web client shows it.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class HostDTO
    {
        public string ID { get; set; }
        public int HostID { get; set; }
        public string Name { get; set; }
        public string IPAddress { get; set; }
        public bool IsFinalHop { get; set; }
    }
}
