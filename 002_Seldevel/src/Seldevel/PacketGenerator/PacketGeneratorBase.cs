using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using App.Networking;
using CacheEntries;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// What the three socket generators share: probes of one batch leave in hop order spaced by
    /// their inter-hop delay, each waits for its reply (or its timeout) on the shared ICMP listener,
    /// and each answered or lost probe is handed back through <see cref="ReplyReceived"/>.
    /// </summary>
    public abstract class PacketGeneratorBase : IPacketGenerator
    {
        protected static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(3);

        private readonly object gate = new object();
        private IcmpListener listener;

        /// <summary>A probe got its reply, or was lost.</summary>
        public event PacketHandler ReplyReceived;

        protected IcmpListener Listener => listener;

        public bool IsStarted
        {
            get { lock (gate) return listener != null; }
        }

        public virtual void Start()
        {
            lock (gate)
            {
                if (listener == null)
                    listener = IcmpListener.Acquire();
            }
        }

        public void EnsureStarted()
        {
            if (!IsStarted)
                Start();
        }

        public virtual void Stop()
        {
            lock (gate)
            {
                if (listener != null)
                {
                    IcmpListener.Release(listener);
                    listener = null;
                }
            }
        }

        public void SendPackets(params PacketInformation[] packetRequests)
        {
            if (packetRequests == null || packetRequests.Length == 0)
                return;
            EnsureStarted();
            Task.Run(() => SendBatchAsync(packetRequests));
        }

        private async Task SendBatchAsync(PacketInformation[] packets)
        {
            var probes = new List<Task>(packets.Length);
            for (int i = 0; i < packets.Length; i++)
            {
                var packet = packets[i];
                if (packet == null)
                    continue;
                if (i > 0 && packet.InterHopDelay > TimeSpan.Zero)
                    await Task.Delay(packet.InterHopDelay).ConfigureAwait(false);
                probes.Add(ProbeAndReportAsync(packet));
            }
            await Task.WhenAll(probes).ConfigureAwait(false);
        }

        private async Task ProbeAndReportAsync(PacketInformation packet)
        {
            try
            {
                if (packet.TargetAddress == null || packet.TargetAddress.AddressFamily != AddressFamily.InterNetwork)
                    packet.IsIgnore = true;
                else
                    await ProbeAsync(packet).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // The probe could not be sent or its socket failed: it counts as lost.
                MarkLost(packet);
            }
            ReplyReceived?.Invoke(packet);
        }

        /// <summary>Sends one probe and fills its reply part.</summary>
        protected abstract Task ProbeAsync(PacketInformation packet);

        protected static TimeSpan TimeoutOf(PacketInformation packet)
        {
            return packet.Timeout > TimeSpan.Zero ? packet.Timeout : DefaultTimeout;
        }

        /// <summary>Waits for the reply up to the probe's timeout; null when none came.</summary>
        protected static async Task<IcmpReply> WaitAsync(Task<IcmpReply> reply, TimeSpan timeout)
        {
            var done = await Task.WhenAny(reply, Task.Delay(timeout)).ConfigureAwait(false);
            return done == reply && reply.Status == TaskStatus.RanToCompletion ? reply.Result : null;
        }

        protected static void MarkLost(PacketInformation packet)
        {
            packet.ReplyAddress = null;
            packet.IsTimeout = true;
            packet.Latency = FloatComparer.Lo;
        }

        /// <summary>Fills the reply part from an ICMP answer, or marks the probe lost.</summary>
        protected static void Fill(PacketInformation packet, IcmpReply reply, long sentAt, bool unreachableMeansArrived)
        {
            if (reply == null)
            {
                MarkLost(packet);
                return;
            }
            packet.ReplyAddress = reply.Address;
            packet.Latency = Milliseconds(sentAt, reply.Timestamp);
            packet.IsTimeout = false;
            // An unreachable answer from anyone but the target (or a port-unreachable one where it
            // means the probe arrived) tells the route goes no further.
            packet.IsNotParticipating = reply.IsUnreachable && !(unreachableMeansArrived && reply.IsPortUnreachable) &&
                                        !reply.Address.Equals(packet.TargetAddress);
        }

        protected static float Milliseconds(long from, long to)
        {
            return (float)((to - from) * 1000.0 / Stopwatch.Frequency);
        }

        /// <summary>Probe payload: the cargo repeated to the packet size (zeros when there is none).</summary>
        protected static byte[] Payload(PacketInformation packet, int headerBytes)
        {
            int size = Math.Max(0, packet.PacketSize - headerBytes);
            var data = new byte[size];
            if (packet.Cargo.Length > 0)
                for (int i = 0; i < size; i++)
                    data[i] = packet.Cargo[i % packet.Cargo.Length];
            return data;
        }

        /// <summary>Sets TTL, TOS and fragmentation and binds to the chosen interface's address.</summary>
        protected static void Prepare(Socket socket, PacketInformation packet, bool bind)
        {
            socket.Ttl = (short)packet.Ttl;
            if (packet.TosDSCPHeaderByte != 0)
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.TypeOfService, (int)packet.TosDSCPHeaderByte);
            try
            {
                socket.DontFragment = !packet.AllowPacketFragmentation;
            }
            catch (Exception)
            {
                // Not every socket type takes the flag.
            }
            if (bind)
                socket.Bind(new IPEndPoint(InterfaceAddress(packet.NetworkInterface) ?? IPAddress.Any, 0));
        }

        /// <summary>The IPv4 address of the named (or identified) interface; null for the default route.</summary>
        protected static IPAddress InterfaceAddress(string networkInterface)
        {
            if (string.IsNullOrEmpty(networkInterface))
                return null;
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.Id == networkInterface || n.Name == networkInterface);
            return nic?.GetIPProperties().UnicastAddresses
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
        }
    }
}
