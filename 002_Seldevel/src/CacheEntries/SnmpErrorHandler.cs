namespace CacheEntries;

/// <summary>
/// A function to call when a protected SNMP agent has been located and needs to have its community
/// string updated.
/// </summary>
/// <param name="ex">The exception that was encountered</param>
public delegate void SnmpErrorHandler(System.Exception ex);
