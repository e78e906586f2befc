namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    /// <summary>
    /// Asks a sentinel to send its logs for a support ticket.
    /// </summary>
    public class SentinelSupportTicketMessage
    {
        public long SentinelID { get; set; }

        public long TicketID { get; set; }
    }
}
