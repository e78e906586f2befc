using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Seldevel.PacketGenerator.Apple
{
    /// <summary>
    /// Settings of the ICMP generator.
    /// </summary>
    public class CoreFoundationPacketGenSettings : IPacketGeneratorSettings
    {
    }

    /// <summary>
    /// ICMP echo probes over the raw ICMP socket: hop n is an echo request with TTL n, answered by
    /// a time-exceeded message from the router n hops away or an echo reply from the target.
    /// </summary>
    public class CoreFoundationPacketGen : PacketGeneratorBase
    {
        private static int lastIdentifier = Environment.ProcessId & 0x7FFF;
        private readonly ushort identifier;
        private int sequence;
        private readonly object sendGate = new object();

        public CoreFoundationPacketGen()
        {
            identifier = (ushort)(Interlocked.Increment(ref lastIdentifier) & 0xFFFF);
        }

        protected override async Task ProbeAsync(PacketInformation packet)
        {
            ushort seq = (ushort)(Interlocked.Increment(ref sequence) & 0xFFFF);
            var data = BuildEchoRequest(identifier, seq, Payload(packet, 28));
            var listener = Listener;
            var reply = listener.Expect(1, identifier, seq);
            long sentAt;
            try
            {
                lock (sendGate)
                {
                    // The socket is shared: its options are set for each probe under the lock.
                    Prepare(listener.Socket, packet, false);
                    sentAt = Stopwatch.GetTimestamp();
                    listener.Socket.SendTo(data, new IPEndPoint(packet.TargetAddress, 0));
                }
                Fill(packet, await WaitAsync(reply, TimeoutOf(packet)).ConfigureAwait(false), sentAt, false);
            }
            finally
            {
                listener.Forget(1, identifier, seq);
            }
        }

        /// <summary>An ICMP echo request (type 8) with its checksum.</summary>
        public static byte[] BuildEchoRequest(ushort identifier, ushort sequence, byte[] payload)
        {
            var b = new byte[8 + payload.Length];
            b[0] = IcmpListener.EchoRequest;
            b[4] = (byte)(identifier >> 8);
            b[5] = (byte)identifier;
            b[6] = (byte)(sequence >> 8);
            b[7] = (byte)sequence;
            Buffer.BlockCopy(payload, 0, b, 8, payload.Length);
            ushort sum = Checksum(b);
            b[2] = (byte)(sum >> 8);
            b[3] = (byte)sum;
            return b;
        }

        /// <summary>The Internet checksum (RFC 1071).</summary>
        public static ushort Checksum(byte[] b)
        {
            long sum = 0;
            for (int i = 0; i + 1 < b.Length; i += 2)
                sum += (b[i] << 8) | b[i + 1];
            if ((b.Length & 1) == 1)
                sum += b[b.Length - 1] << 8;
            while ((sum >> 16) != 0)
                sum = (sum & 0xFFFF) + (sum >> 16);
            return (ushort)~sum;
        }
    }
}
