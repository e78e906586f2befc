using System;
using Seldevel.Model;

namespace Collector
{
    /// <summary>A comment at a time of a trace, as the collector keeps and syncs it.</summary>
    public class CommentRecord : IComment
    {
        private long commentId;
        private long objectId;
        private DateTime dateTime;
        private string text;
        private bool deleted;

        public CommentRecord()
        {
        }

        public CommentRecord(DateTime dateTime, string text)
        {
            this.dateTime = dateTime;
            this.text = text;
        }

        public long CommentID
        {
            get { return commentId; }
            set { commentId = value; }
        }

        public DateTime Date
        {
            get { return dateTime; }
            set { dateTime = value; }
        }

        public string Contents
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>The id the comment has on the hub or in the store it was synced with.</summary>
        public long ObjectID
        {
            get { return objectId; }
            set { objectId = value; }
        }

        public void SetText(string value) { text = value; }
        public void SetDateTime(DateTime value) { dateTime = value; }
        public void SetObjectId(long value) { objectId = value; }
        public void SetCommentId(long value) { commentId = value; }
        public void SetDeleted(bool value) { deleted = value; }

        public DateTime Time() { return dateTime; }
        public string Text() { return text; }

        /// <summary>Deleted: kept only to tell others about the deletion.</summary>
        public bool IsTimedOut() { return deleted; }

        public long a() { return commentId; }
        public string b() { return text; }
        public DateTime B() { return dateTime; }
        public long C() { return objectId; }
        public void A(DateTime value) { dateTime = value; }
        public void a(long value) { objectId = value; }
    }
}
