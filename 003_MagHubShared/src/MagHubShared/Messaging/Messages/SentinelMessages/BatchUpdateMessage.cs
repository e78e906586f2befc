using System.Collections.Generic;

namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// A session's new data since the last batch.
    /// </summary>
    public class BatchUpdateMessage : ILowPriorityMessage
    {
        public long HubSessionID { get; set; }

        public string SessionUniqueID { get; set; }

        public List<HostMessageData> HostUpdates { get; set; }

        public List<RouteMessageData> NewRoutes { get; set; }

        public List<SampleSetMessageData> NewSampleSets { get; set; }

        public List<CommentMessageData> CommentUpdates { get; set; }

        public List<ExceptionBundleMessageData> ExceptionBundles { get; set; }
    }
}
