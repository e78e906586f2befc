namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SummaryDetailsDTO : ListDetailsDTO
    {
        public string SummaryName { get; set; }
        public bool CanClose { get; set; }
        public bool IsAllTargets { get; set; }
        public int HostCount { get; set; }
    }
}
