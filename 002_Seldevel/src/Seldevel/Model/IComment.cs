using System;
using System.Reflection;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>A comment on a trace's timeline.</summary>
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IComment
    {
        [Member(1)]
        long CommentID { get; set; }

        [Member(2)]
        DateTime Date { get; set; }

        [Member(3)]
        string Contents { get; set; }

        [Member(4)]
        long ObjectID { get; set; }
    }

    /// <summary>The short names callers use for the comment's members.</summary>
    public static class CommentNames
    {
        public static long a(this IComment comment)
        {
            return comment.CommentID;
        }

        public static string b(this IComment comment)
        {
            return comment.Contents;
        }

        public static DateTime B(this IComment comment)
        {
            return comment.Date;
        }

        public static long C(this IComment comment)
        {
            return comment.ObjectID;
        }
    }
}
