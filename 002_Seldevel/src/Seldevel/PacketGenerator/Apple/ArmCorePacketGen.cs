using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Seldevel.PacketGenerator.Apple
{
    /// <summary>
    /// Settings of the TCP generator: the destination port the SYN probes go to.
    /// </summary>
    public class ArmCorePacketGenSettings : IPacketGeneratorSettings
    {
        public int DestinationPort { get; set; } = 80;
    }

    /// <summary>
    /// TCP probes: a connection attempt (SYN) with TTL n, answered by a time-exceeded message from
    /// the router n hops away, or by the target accepting or refusing the connection.
    /// </summary>
    public class ArmCorePacketGen : PacketGeneratorBase
    {
        /// <summary>
        /// Where the TCP helper lives. The probes are sent by this process itself, so the helper is
        /// the program's own folder.
        /// </summary>
        public static string GetHelperPath()
        {
            return AppContext.BaseDirectory;
        }

        protected override async Task ProbeAsync(PacketInformation packet)
        {
            int port = (packet.GeneratorSettings as ArmCorePacketGenSettings)?.DestinationPort ?? 80;
            var timeout = TimeoutOf(packet);
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                Prepare(socket, packet, true);
                socket.LingerState = new LingerOption(true, 0);
                ushort localPort = (ushort)((IPEndPoint)socket.LocalEndPoint).Port;
                var listener = Listener;
                var icmp = listener.Expect(6, localPort, (ushort)port);
                using (var cts = new CancellationTokenSource(timeout))
                {
                    long sentAt = Stopwatch.GetTimestamp();
                    var connect = socket.ConnectAsync(new IPEndPoint(packet.TargetAddress, port), cts.Token).AsTask();
                    try
                    {
                        var first = await Task.WhenAny(connect, icmp, Task.Delay(timeout)).ConfigureAwait(false);
                        if (first == icmp && icmp.Status == TaskStatus.RanToCompletion)
                        {
                            Fill(packet, icmp.Result, sentAt, false);
                        }
                        else if (first == connect)
                        {
                            long at = Stopwatch.GetTimestamp();
                            bool arrived = connect.Status == TaskStatus.RanToCompletion ||
                                           (connect.Exception?.InnerException as SocketException)?.SocketErrorCode == SocketError.ConnectionRefused;
                            if (arrived)
                            {
                                packet.ReplyAddress = packet.TargetAddress;
                                packet.Latency = Milliseconds(sentAt, at);
                                packet.IsTimeout = false;
                            }
                            else
                            {
                                // An ICMP answer may be what failed the connection.
                                Fill(packet, await WaitAsync(icmp, TimeSpan.FromMilliseconds(50)).ConfigureAwait(false), sentAt, false);
                            }
                        }
                        else
                        {
                            MarkLost(packet);
                        }
                    }
                    finally
                    {
                        listener.Forget(6, localPort, (ushort)port);
                        cts.Cancel();
                        try { await connect.ConfigureAwait(false); } catch (Exception) { }
                    }
                }
            }
        }
    }
}
