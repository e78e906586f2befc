using System;

namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TargetDetailsDTO : ListDetailsDTO
    {
        public string SessionID { get; set; }
        public string TargetName { get; set; }
        public string TargetIP { get; set; }
        public string ConfigurationName { get; set; }
        public double TraceInterval { get; set; }
        public bool IsRunning { get; set; }
        public string SentinelId { get; set; }
        public DateTime? TraceStart { get; set; }
        public DateTime? TraceEnd { get; set; }
    }
}
