namespace MagHubClient
{
    /// <summary>
    /// Base of a platform's network interface queries (names, types, wireless signal) that a
    /// hub client reports about the machine.
    /// </summary>
    public abstract class NetworkInterfacePlatformSpecificLogic
    {
    }
}
