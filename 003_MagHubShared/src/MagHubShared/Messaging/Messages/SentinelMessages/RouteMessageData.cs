namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// One route of a session: its hops' host IDs in order.
    /// </summary>
    public class RouteMessageData
    {
        public long ObjectID { get; set; }

        public int[] HostIDs { get; set; }
    }
}
