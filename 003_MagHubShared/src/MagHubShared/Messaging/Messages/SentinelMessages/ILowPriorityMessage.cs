namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    public interface ILowPriorityMessage
    {
    }
}
