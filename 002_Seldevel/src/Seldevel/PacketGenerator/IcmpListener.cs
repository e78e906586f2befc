using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// The ICMP reply that answered a probe: who sent it, its type and code, and when it arrived
    /// (Stopwatch ticks).
    /// </summary>
    public sealed class IcmpReply
    {
        public IPAddress Address;
        public byte Type;
        public byte Code;
        public long Timestamp;

        public bool IsEchoReply => Type == IcmpListener.EchoReply;
        public bool IsTimeExceeded => Type == IcmpListener.TimeExceeded;
        public bool IsUnreachable => Type == IcmpListener.DestinationUnreachable;
        public bool IsPortUnreachable => IsUnreachable && Code == 3;
    }

    /// <summary>
    /// One raw IPv4 ICMP socket shared by the packet generators (raw sockets need root). It reads
    /// every ICMP message that reaches this machine and completes the probe waiting for it: an echo
    /// reply by its identifier and sequence; a time-exceeded or unreachable message by the header of
    /// the probe it quotes (ICMP identifier and sequence, or UDP/TCP source and destination port).
    /// </summary>
    public sealed class IcmpListener : IDisposable
    {
        public const byte EchoReply = 0;
        public const byte DestinationUnreachable = 3;
        public const byte EchoRequest = 8;
        public const byte TimeExceeded = 11;

        private static readonly object gate = new object();
        private static IcmpListener shared;
        private static int users;

        private readonly Socket socket;
        private readonly Thread reader;
        private readonly ConcurrentDictionary<(int, ushort, ushort), TaskCompletionSource<IcmpReply>> waiting =
            new ConcurrentDictionary<(int, ushort, ushort), TaskCompletionSource<IcmpReply>>();
        private volatile bool closed;

        private IcmpListener()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
            socket.Bind(new IPEndPoint(IPAddress.Any, 0));
            socket.ReceiveTimeout = 500;
            reader = new Thread(ReadLoop) { IsBackground = true, Name = "ICMP listener" };
            reader.Start();
        }

        /// <summary>The raw ICMP socket, also used to send echo requests.</summary>
        public Socket Socket => socket;

        public static IcmpListener Acquire()
        {
            lock (gate)
            {
                if (shared == null || shared.closed)
                    shared = new IcmpListener();
                users++;
                return shared;
            }
        }

        public static void Release(IcmpListener listener)
        {
            lock (gate)
            {
                if (listener != shared || users == 0)
                    return;
                if (--users == 0)
                {
                    shared.Dispose();
                    shared = null;
                }
            }
        }

        /// <summary>Waits for the reply to a probe; protocol is 1 (ICMP echo), 6 (TCP) or 17 (UDP).</summary>
        public Task<IcmpReply> Expect(int protocol, ushort first, ushort second)
        {
            var tcs = new TaskCompletionSource<IcmpReply>(TaskCreationOptions.RunContinuationsAsynchronously);
            waiting[(protocol, first, second)] = tcs;
            return tcs.Task;
        }

        public void Forget(int protocol, ushort first, ushort second)
        {
            waiting.TryRemove((protocol, first, second), out _);
        }

        private void ReadLoop()
        {
            var buffer = new byte[65536];
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (!closed)
            {
                int length;
                try
                {
                    length = socket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock)
                {
                    continue;
                }
                catch (Exception)
                {
                    if (closed)
                        return;
                    continue;
                }
                long now = Stopwatch.GetTimestamp();
                try
                {
                    Dispatch(buffer, length, now);
                }
                catch (Exception)
                {
                    // A malformed or foreign packet: nothing waits for it.
                }
            }
        }

        /// <summary>Reads one IPv4 packet carrying ICMP and completes the probe it answers.</summary>
        internal bool Dispatch(byte[] b, int length, long timestamp)
        {
            if (!TryParse(b, length, out var reply, out var key))
                return false;
            reply.Timestamp = timestamp;
            if (waiting.TryRemove(key, out var tcs))
            {
                tcs.TrySetResult(reply);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses an IPv4 packet carrying ICMP into the reply and the key of the probe it answers.
        /// </summary>
        public static bool TryParse(byte[] b, int length, out IcmpReply reply, out (int, ushort, ushort) key)
        {
            reply = null;
            key = default;
            if (length < 20 || (b[0] >> 4) != 4)
                return false;
            int ihl = (b[0] & 0x0F) * 4;
            if (b[9] != 1 || length < ihl + 8)
                return false;
            byte type = b[ihl];
            byte code = b[ihl + 1];
            var source = new IPAddress(new[] { b[12], b[13], b[14], b[15] });
            reply = new IcmpReply { Address = source, Type = type, Code = code };

            if (type == EchoReply)
            {
                key = (1, ReadUShort(b, ihl + 4), ReadUShort(b, ihl + 6));
                return true;
            }

            if (type != TimeExceeded && type != DestinationUnreachable)
                return false;

            // The quoted probe: its IP header, then at least 8 bytes of what it carried.
            int inner = ihl + 8;
            if (length < inner + 20)
                return false;
            int innerIhl = (b[inner] & 0x0F) * 4;
            int protocol = b[inner + 9];
            int payload = inner + innerIhl;
            if (length < payload + 8)
                return false;
            if (protocol == 1)
            {
                if (b[payload] != EchoRequest)
                    return false;
                key = (1, ReadUShort(b, payload + 4), ReadUShort(b, payload + 6));
                return true;
            }
            if (protocol == 6 || protocol == 17)
            {
                key = (protocol, ReadUShort(b, payload), ReadUShort(b, payload + 2));
                return true;
            }
            return false;
        }

        private static ushort ReadUShort(byte[] b, int offset)
        {
            return (ushort)((b[offset] << 8) | b[offset + 1]);
        }

        public void Dispose()
        {
            closed = true;
            try
            {
                socket.Close();
            }
            catch (Exception)
            {
            }
            foreach (var tcs in waiting.Values)
                tcs.TrySetCanceled();
            waiting.Clear();
        }
    }
}
