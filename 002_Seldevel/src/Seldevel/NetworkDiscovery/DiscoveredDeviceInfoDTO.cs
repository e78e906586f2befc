using System.Reflection;

namespace Seldevel.NetworkDiscovery
{
    /// <summary>
    /// One device found by local network discovery, in the shape it travels in (a sentinel's
    /// LndDataMessage devices, the sidekick target lookup): the same fields as
    /// ISentinelLndDeviceDataArgs, addresses as text.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class DiscoveredDeviceInfoDTO
    {
        public string IPString { get; set; }

        public string MacAddressString { get; set; }

        public string MacVendorInfo { get; set; }

        public string Hostname { get; set; }

        /// <summary>Ping round trip in milliseconds; NaN when the device did not answer a ping.</summary>
        public float ResponseLatency { get; set; } = float.NaN;

        public string[] DiscoveryProtocols { get; set; }

        public string[] Descriptions { get; set; }
    }
}
