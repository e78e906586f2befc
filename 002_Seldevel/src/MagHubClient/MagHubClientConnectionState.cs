namespace MagHubClient
{
    /// <summary>
    /// Where a hub client's stream connection stands.
    /// </summary>
    public enum MagHubClientConnectionState : byte
    {
        NotStarted,
        Connecting,
        Connected,
        Disconnected,
        Reconnecting,
        Rejected,
        ShuttingDown,
        ShutDown
    }
}
