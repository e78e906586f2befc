namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// An error a session raised.
    /// </summary>
    public class ExceptionBundleMessageData
    {
        public long ObjectID { get; set; }

        public string ExceptionBundleJson { get; set; }
    }
}
