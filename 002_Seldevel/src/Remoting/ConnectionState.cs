namespace Remoting
{
    /// <summary>
    /// The state a client transport reports through <see cref="IClientTransport.ConnectionChangedEvent"/>.
    /// </summary>
    public enum ConnectionState
    {
        Connected,
        Disconnected,
        Reconnected,
        Forcefully_Disconnected
    }
}
