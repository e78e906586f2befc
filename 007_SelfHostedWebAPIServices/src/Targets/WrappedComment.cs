using Seldevel.Model;
using SharedWebAPI.Models;

namespace Targets
{
    /// <summary>A collector's comment with the web ID of its session.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class WrappedComment : IWrappedComment
    {
        public WrappedComment(string sessionID, IComment comment)
        {
            SessionID = sessionID;
            Comment = comment;
        }

        public string SessionID { get; }
        public IComment Comment { get; }

        public System.DateTime B() => Comment.Date;
    }
}
