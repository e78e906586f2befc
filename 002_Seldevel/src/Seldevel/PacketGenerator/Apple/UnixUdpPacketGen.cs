using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Seldevel.PacketGenerator.Apple
{
    /// <summary>
    /// Settings of the UDP generator: the first destination port (traceroute's 33434); hop n goes
    /// to the port after it by n.
    /// </summary>
    public class UnixUdpPacketGenSettings : IPacketGeneratorSettings
    {
        public int BasePort { get; set; } = 33434;
    }

    /// <summary>
    /// UDP probes: a datagram with TTL n to an unused high port, answered by a time-exceeded message
    /// from the router n hops away, or a port-unreachable message from the target.
    /// </summary>
    public class UnixUdpPacketGen : PacketGeneratorBase
    {
        protected override async Task ProbeAsync(PacketInformation packet)
        {
            int basePort = (packet.GeneratorSettings as UnixUdpPacketGenSettings)?.BasePort ?? 33434;
            ushort port = (ushort)(basePort + (packet.IsTargetProbe ? 0 : packet.Hop));
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                Prepare(socket, packet, true);
                ushort localPort = (ushort)((IPEndPoint)socket.LocalEndPoint).Port;
                var listener = Listener;
                var reply = listener.Expect(17, localPort, port);
                try
                {
                    long sentAt = Stopwatch.GetTimestamp();
                    socket.SendTo(Payload(packet, 28), new IPEndPoint(packet.TargetAddress, port));
                    Fill(packet, await WaitAsync(reply, TimeoutOf(packet)).ConfigureAwait(false), sentAt, true);
                }
                finally
                {
                    listener.Forget(17, localPort, port);
                }
            }
        }
    }
}
