namespace CacheEntries;

/// <summary>
/// data packet transport type
/// </summary>
public enum PacketTransportType
{
    /// <summary>
    /// kMtu_ClientCollectorIPv4
    /// </summary>
    ClientCollectorIPv4,

    /// <summary>
    /// kMtu_CollectorClientIPv4
    /// </summary>
    CollectorClientIPv4
}
