namespace SharedWebAPI.Models
{
    /// <summary>A trace target as the web client lists it.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TargetDTO
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string IPAddress { get; set; }
        public string ConfigurationID { get; set; }
        public double TraceInterval { get; set; }
        public bool IsRunning { get; set; }
        public bool FinalHopOnly { get; set; }
    }
}
