using System;
using System.Collections.Generic;
using System.Linq;
using Collector;

namespace CacheEntries
{
    /// <summary>The comments of a trace, in time order, with their ids.</summary>
    public class ProbeRegistry
    {
        private readonly List<CommentRecord> comments = new List<CommentRecord>();
        private long lastId;

        public int Count
        {
            get { lock (comments) { return comments.Count; } }
        }

        /// <summary>Adds a new comment at the time.</summary>
        public CommentRecord A(DateTime time, string text)
        {
            var comment = new CommentRecord(time, text);
            lock (comments)
            {
                comment.SetCommentId(++lastId);
                Insert(comment);
            }
            return comment;
        }

        /// <summary>Changes the text of the comment with the id; null when there is none.</summary>
        public CommentRecord A(long commentId, string text)
        {
            lock (comments)
            {
                CommentRecord comment = comments.FirstOrDefault(c => c.a() == commentId);
                comment?.SetText(text);
                return comment;
            }
        }

        /// <summary>Removes the comment with the id and returns it, marked deleted; null when there is none.</summary>
        public CommentRecord a(long commentId)
        {
            lock (comments)
            {
                CommentRecord comment = comments.FirstOrDefault(c => c.a() == commentId);
                if (comment != null)
                {
                    comments.Remove(comment);
                    comment.SetDeleted(true);
                }
                return comment;
            }
        }

        /// <summary>Adds a comment that already has an id (loaded or synced), replacing one with the same id.</summary>
        public void Add(CommentRecord comment)
        {
            lock (comments)
            {
                if (comment.a() > 0)
                {
                    comments.RemoveAll(c => c.a() == comment.a());
                    if (comment.a() > lastId)
                    {
                        lastId = comment.a();
                    }
                }
                else
                {
                    comment.SetCommentId(++lastId);
                }
                Insert(comment);
            }
        }

        private void Insert(CommentRecord comment)
        {
            int index = comments.FindLastIndex(c => c.Time() <= comment.Time());
            comments.Insert(index + 1, comment);
        }

        public IEnumerable<CommentRecord> Filter(Func<CommentRecord, bool> predicate)
        {
            lock (comments)
            {
                return comments.Where(predicate).ToList();
            }
        }

        public IEnumerable<CommentRecord> A(Func<CommentRecord, bool> predicate)
        {
            return Filter(predicate);
        }

        public void Clear()
        {
            lock (comments)
            {
                comments.Clear();
            }
        }
    }
}
