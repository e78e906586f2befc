/*
 * Carries the details of one comment change as a plain data object: the comment involved, the
 * action applied to it and a collector identifier, each a read/write property over a private field
 * with no validation.
 */
namespace Seldevel.Controller
{
    using Seldevel.Model;
    using System.Reflection;
    using global::Utils;
    using Remoting;

    [ConstructClass(ConstructType.BitSerializer)]
    [Obfuscation(ApplyToMembers=true)]
    public class CommentChangedArgs : ICommentChangeArgs
    {
        /// <summary>
        /// Null until assigned; the getter returns the same reference that was last set.
        /// </summary>
        private IComment _Comment;

        public IComment Comment
        {
            get { return this._Comment; }
            set { this._Comment = value; }
        }

        private CommentAction _Action;

        public CommentAction Action
        {
            get { return this._Action; }
            set { this._Action = value; }
        }

        private string _CollectorID;

        public string CollectorID
        {
            get { return this._CollectorID; }
            set { this._CollectorID = value; }
        }
    }
}
