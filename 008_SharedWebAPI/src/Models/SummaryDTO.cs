using Seldevel.Model;

namespace SharedWebAPI.Models
{
    /// <summary>A summary (a named group of targets) as the web client lists it.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SummaryDTO
    {
        public string UniqueID { get; set; }
        public string Name { get; set; }
        public bool CanClose { get; set; }
        public bool CanChangeTargets { get; set; }
        public int TargetCount { get; set; }
        public bool IsAllTargets { get; set; }
        public bool Editable { get; set; }
        public bool HasBeenUpdated { get; set; }

        public SummaryDTO()
        {
        }

        public SummaryDTO(ISummary summary)
        {
            UniqueID = WebConstants.SUMMARY_ID_PREFIX + Identifiers.IdCodec.Encode(summary.UniqueID);
            Name = summary.Name;
            IsAllTargets = summary.IsAllTargets;
            CanClose = !summary.IsAllTargets;
            CanChangeTargets = !summary.IsAllTargets;
            TargetCount = summary.Hosts?.Count ?? 0;
            Editable = true;
            HasBeenUpdated = true;
        }
    }
}
