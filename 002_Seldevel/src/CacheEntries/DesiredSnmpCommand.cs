namespace CacheEntries;

/// <summary>
/// desiredSnmpCmd
/// </summary>
public enum DesiredSnmpCommand
{
    /// <summary>
    /// Desired, updated scommStats requested
    /// 
    /// sending one additional Sentinel snmp request for agents to report their latest dsaStats
    /// </summary>
    RequestScommStats,

    /// <summary>
    /// Desired, updated compStats requested
    /// 
    /// sending one additional Sentinel snmp request for agents to report their latest comStats
    /// </summary>
    RequestCompStats,

    /// <summary>
    /// Skip checking available SNMP metrics
    /// </summary>
    SkipMetrics
}
