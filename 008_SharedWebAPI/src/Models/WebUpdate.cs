using System.Collections.Generic;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// A change pushed to web clients: hosts, targets and summaries that changed (keyed by web ID;
    /// a null value means removed) and summaries a closed target left.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class WebUpdate
    {
        public Dictionary<string, HostDTO> HostUpdates { get; set; }
        public Dictionary<string, TargetDTO> TargetUpdates { get; set; }
        public Dictionary<string, SummaryDTO> SummaryUpdates { get; set; }
        public List<string> SummaryRemovals { get; set; }
    }
}
