/*
 * Declares the packet-generator contracts: a packet-type enum with lowercase display labels,
 * remotable interface and generator descriptions, and the generator's start, stop and send
 * operations.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Seldevel.Licensing;

namespace Seldevel.PacketGenerator {
  [Obfuscation(ApplyToMembers = true)]
  public enum GenericPacketType {
    [Display(Name = "icmp")] ICMP = 0,
    [Display(Name = "udp")] UDP = 1,
    [Display(Name = "tcp")] TCP = 2,
    [Display(Name = "unsupported")] Unsupported = 3,
    /// <summary>
    /// The Ipv4_ names are aliases equal to 0, 1 and 2, so they compare equal to ICMP, UDP and TCP,
    /// and they carry no Display label of their own.
    /// </summary>
    Ipv4_ICMP = ICMP, Ipv4_UDP = UDP, Ipv4_TCP = TCP,
  }

  [Remoting.Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface INetworkInterfaceData {
    [Remoting.Member(1)]
    string ID { get; set; }
    [Remoting.Member(2)]
    string DisplayName { get; set; }
  }

  [Remoting.Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IPacketGenInfo {
    [Remoting.Member(1)]
    string ID { get; set; }
    [Remoting.Member(2)]
    string Name { get; set; }
    [Remoting.Member(3)]
    GenericPacketType GenericPacketType { get; set; }
    [Remoting.Member(4)]
    LicenseStatusMode RequiredLicenseMode { get; set; }
  }

  [Obfuscation(ApplyToMembers = true)]
  public interface IPacketGenerator {
    /// <summary>
    /// params lets callers pass any number of packets; passing none yields an empty array.
    /// </summary>
    void SendPackets(params PacketInformation[] packetRequests);
    void Start();
    void EnsureStarted();
    void Stop();
  }
}
