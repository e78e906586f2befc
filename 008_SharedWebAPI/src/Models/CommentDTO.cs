using System;
using Seldevel.Model;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// A comment on a trace's timeline. Two sets of names reach it: the session form (SessionID,
    /// CommenterAlias, CommentText, CommentDate, numeric ID) and the web form (SessionWebId, Text,
    /// When, string Id); each pair reads and writes the same value.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class CommentDTO
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Type { get; set; }
        public DateTime When { get; set; }
        public string ExtraAttributesJson { get; set; }
        public string SessionWebId { get; set; }
        public string CommenterAlias { get; set; }

        public long? ID
        {
            get { return long.TryParse(Id, out var id) ? id : (long?)null; }
            set { Id = value?.ToString(); }
        }
        public string SessionID { get { return SessionWebId; } set { SessionWebId = value; } }
        public string CommentText { get { return Text; } set { Text = value; } }
        public DateTime CommentDate { get { return When; } set { When = value; } }

        public CommentDTO()
        {
        }

        public CommentDTO(SessionComment comment)
        {
            ID = comment.CommentID;
            SessionID = comment.SessionID;
            CommenterAlias = comment.CreatedBy;
            Text = comment.Text;
            When = DateTime.SpecifyKind(comment.Timestamp, DateTimeKind.Utc);
        }

        public CommentDTO(IWrappedComment wrapped) : this(wrapped?.Comment)
        {
            SessionWebId = wrapped?.SessionID;
        }

        public CommentDTO(IComment comment)
        {
            if (comment == null)
                return;
            Id = comment.a().ToString();
            Text = comment.b();
            When = DateTime.SpecifyKind(comment.B(), DateTimeKind.Utc);
        }
    }
}
