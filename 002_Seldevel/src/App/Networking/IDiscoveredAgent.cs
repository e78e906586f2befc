using System.Net;

namespace App.Networking
{
    /// <summary>
    /// Returned by the LiteNetLib DiscoveryMessageClient, provides a client with access to the most recently
    /// discovered SNMP agent's IP Address and Port.
    /// </summary>
    public interface IDiscoveredAgent
    {
        /// <summary>
        /// Gets the <see cref="IPAddress"/> of the SNMP agent the collector is discoverying.
        /// </summary>
        /// <returns>The IP Address of the most recently discovered SNMP agent</returns>
        IPAddress GetAgentAddress();

        /// <summary>
        /// Gets the UDP Port the SNMP agent the collector is discoverying is listening on.
        /// </summary>
        /// <returns>The port number listening.</returns>
        ushort GetAgentPort();
    }
}
