namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// A comment added to (or deleted from) a session's timeline.
    /// </summary>
    public class CommentMessageData
    {
        public long CommentID { get; set; }

        public string CommentValue { get; set; }

        public long DateTime { get; set; }

        public long ObjectID { get; set; }

        public bool Deleted { get; set; }
    }
}
