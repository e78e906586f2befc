using MagHubShared.Data_Transfer_Objects;

namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// The answer to MagnetoMessages.SentinelManagementRequestMessage with the same RequestGuid.
    /// </summary>
    public class SentinelManagementResponseMessage
    {
        public string RequestGuid { get; set; }

        public bool Success { get; set; }

        public string Text { get; set; }

        public SentinelInfo[] Sentinels { get; set; }

        public int AllSessions { get; set; }

        public int AssociatedSessions { get; set; }
    }
}
