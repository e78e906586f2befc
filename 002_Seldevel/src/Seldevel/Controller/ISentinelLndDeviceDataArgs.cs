/*
 * One device record from a sentinel, keyed by SentinelID: IP, MAC address, vendor and hostname as
 * strings, a float response latency, and two string arrays for discovery protocols and
 * descriptions.
 */
using Remoting;
using System.Reflection;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ISentinelLndDeviceDataArgs
    {
        [Member(1)]
        long SentinelID { get;set; }
        [Member(2)]
        string IP { get; set; }

        [Member(3)]
        string MacVendorInfo { get; set; }

        [Member(4)]
        string MacAddress { get; set; }

        [Member(5)]
        float ResponseLatency { get; set; }

        [Member(6)]
        string[] DiscoveryProtocols { get; set; }

        [Member(7)]
        string[] Descriptions { get; set; }

        [Member(8)]
        string Hostname { get; set; }
    }
}
