global using by = App.Networking.DiscoveredAgent;

using System.Net;

namespace App.Networking
{
    /// <summary>
    /// An SNMP agent found by collector discovery: its address and UDP port (by is the same type
    /// under its obfuscated name).
    /// </summary>
    public readonly struct DiscoveredAgent : IDiscoveredAgent
    {
        private readonly IPAddress address;
        private readonly ushort port;

        public DiscoveredAgent(IPAddress address, ushort port)
        {
            this.address = address;
            this.port = port;
        }

        public IPAddress GetAgentAddress() => address;

        public ushort GetAgentPort() => port;

        public override string ToString() => new IPEndPoint(address ?? IPAddress.None, port).ToString();
    }
}
