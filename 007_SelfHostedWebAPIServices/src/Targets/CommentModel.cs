using System;
using Seldevel.Model;

namespace Targets
{
    /// <summary>A comment built by the web services to hand to a collector; the A() overloads set its parts.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class CommentModel : IComment
    {
        public long CommentID { get; set; }
        public DateTime Date { get; set; }
        public string Contents { get; set; }
        public long ObjectID { get; set; }
        /// <summary>True for a comment the program wrote itself (not typed by a user).</summary>
        public bool IsAutomatic { get; set; }

        public void A(long commentId) => CommentID = commentId;
        public void A(string text) => Contents = text;
        public void A(DateTime date) => Date = date;
        public void A(bool isAutomatic) => IsAutomatic = isAutomatic;
    }
}
