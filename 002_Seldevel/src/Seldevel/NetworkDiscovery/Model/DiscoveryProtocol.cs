namespace Seldevel.NetworkDiscovery.Model
{
    /// <summary>The ways local network discovery finds devices.</summary>
    public enum DiscoveryProtocol
    {
        SubnetPing,
        Zeroconf,
        Ssdp,
        Arp,
    }
}
