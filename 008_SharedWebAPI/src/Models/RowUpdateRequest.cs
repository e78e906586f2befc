using System;

namespace SharedWebAPI.Models
{
    /// <summary>The plain form of <see cref="IRowUpdateRequest"/>; the hub's JSON reads requests into it.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class RowUpdateRequest : IRowUpdateRequest
    {
        public string ID { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
