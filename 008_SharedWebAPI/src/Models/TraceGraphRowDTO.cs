using System;
using System.Collections.Generic;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// One row of the web trace grid: which host it is, its column values keyed by column name,
    /// and the range and state of the trace behind it.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TraceGraphRowDTO
    {
        public string ID { get; set; }
        public int HostID { get; set; }
        public int Hop { get; set; }
        public string Name { get; set; }
        public string IPAddress { get; set; }
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
        public bool Editable { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public DateTime TraceStart { get; set; }
        public DateTime TraceEnd { get; set; }
        public double TraceInterval { get; set; }
        public bool IsRunning { get; set; }
        public string SentinelId { get; set; }
    }
}
