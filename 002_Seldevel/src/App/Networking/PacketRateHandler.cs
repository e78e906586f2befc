using Seldevel.PacketGenerator;

namespace App.Networking;

/// <summary>
/// A function to call when the hops per second rate of a method is to be modified
/// </summary>
public delegate void PacketRateHandler(IPacketGenerator method);
