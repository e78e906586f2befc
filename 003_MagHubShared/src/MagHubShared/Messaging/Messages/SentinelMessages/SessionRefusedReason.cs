namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// Why the hub refused a session a client asked for.
    /// </summary>
    public enum SessionRefusedReason
    {
        None,
        Unknown,
        SentinelOffline,
        SentinelDeleted,
        SessionLimitReached,
        NotAuthorized
    }
}
