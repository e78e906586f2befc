namespace MagHubShared.Messaging
{
    public enum Priority
    {
        Low,
        Medium
    }
}
