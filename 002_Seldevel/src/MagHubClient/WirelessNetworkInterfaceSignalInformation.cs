namespace MagHubClient
{
    /// <summary>
    /// The signal of one wireless interface: RSSI and noise in dBm.
    /// </summary>
    public class WirelessNetworkInterfaceSignalInformation
    {
        public WirelessNetworkInterfaceSignalInformation(string interfaceName, int rssi, int noise)
        {
            InterfaceName = interfaceName;
            Rssi = rssi;
            Noise = noise;
        }

        public string InterfaceName { get; }

        public int Rssi { get; }

        public int Noise { get; }

        /// <summary>Signal to noise ratio in dB.</summary>
        public int SignalToNoise => Rssi - Noise;
    }
}
