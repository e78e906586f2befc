namespace Seldevel.PacketGenerator
{
    /// <summary>A network interface packets can be sent from; an empty ID stands for the default route.</summary>
    public class NetworkInterfaceData : INetworkInterfaceData
    {
        public string ID { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
    }
}
