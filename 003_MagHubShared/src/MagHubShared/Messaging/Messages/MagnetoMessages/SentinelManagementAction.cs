namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    /// <summary>
    /// What a SentinelManagementRequestMessage asks of the hub.
    /// </summary>
    public enum SentinelManagementAction
    {
        List,
        Create,
        Delete,
        Rename,
        ForceReconnect,
        GetInfo,
        SendAutoConfigLink,
        SendMagicLink,
        GetAutoConfigLink,
        GetConfigLink
    }
}
