using System;

namespace SharedWebAPI.Models
{
    /// <summary>A comment as stored for a session: who wrote it, when, and its text.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SessionComment
    {
        public long CommentID { get; set; }
        public string SessionID { get; set; }
        public string CreatedBy { get; set; }
        public string Text { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
