using System;
using System.Net;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// One probe of a trace and, once answered, its reply. Hop n is sent with TTL n; hop 0 is the
    /// target probe (<see cref="MakeTargetProbe"/>), sent with the full TTL straight to the target.
    /// A generator fills the reply part (address, latency in ms, flags) and hands the packet back.
    /// </summary>
    public class PacketInformation
    {
        /// <summary>TTL of the target probe.</summary>
        public const int TargetProbeTtl = 64;

        public PacketInformation(string collectorId, DateTime traceDateTime, IPAddress targetAddress, string pingTypeId,
            ushort hop, int packetSize, TimeSpan timeout, TimeSpan interHopDelay, byte tosDscpHeaderByte, byte[] cargo,
            bool allowPacketFragmentation, string networkInterface)
        {
            CollectorID = collectorId;
            TraceDateTime = traceDateTime;
            TargetAddress = targetAddress;
            PingTypeID = pingTypeId;
            Hop = hop;
            PacketSize = packetSize;
            Timeout = timeout;
            InterHopDelay = interHopDelay;
            TosDSCPHeaderByte = tosDscpHeaderByte;
            Cargo = cargo ?? Array.Empty<byte>();
            AllowPacketFragmentation = allowPacketFragmentation;
            NetworkInterface = networkInterface;
            Latency = float.NaN;
        }

        public string CollectorID { get; }
        public DateTime TraceDateTime { get; }
        public IPAddress TargetAddress { get; }
        public string PingTypeID { get; }
        public ushort Hop { get; }
        public int PacketSize { get; }
        public TimeSpan Timeout { get; }
        public TimeSpan InterHopDelay { get; }
        public byte TosDSCPHeaderByte { get; }
        public byte[] Cargo { get; }
        public bool AllowPacketFragmentation { get; }
        public string NetworkInterface { get; }

        /// <summary>Number of the trace the probe belongs to.</summary>
        public long TraceNumber { get; set; }

        /// <summary>The packet generator's own settings (PacketGenInfo.CreateSettings).</summary>
        public object GeneratorSettings { get; set; }

        public bool IsTargetProbe { get; private set; }

        /// <summary>The TTL the probe is sent with.</summary>
        public int Ttl => IsTargetProbe ? TargetProbeTtl : Math.Max(1, (int)Hop);

        public void MakeTargetProbe()
        {
            IsTargetProbe = true;
        }

        // ---- the reply ----

        /// <summary>Who answered (a router on the way, or the target); null when nothing did.</summary>
        public IPAddress ReplyAddress { get; set; }

        /// <summary>Round trip in milliseconds; FloatComparer.Lo when the probe was lost.</summary>
        public float Latency { get; set; }

        public bool IsTimeout { get; set; }

        /// <summary>A router answered that it won't pass the probe on (unreachable, prohibited).</summary>
        public bool IsNotParticipating { get; set; }

        /// <summary>The probe could not be sent at all; the trace it belongs to is dropped.</summary>
        public bool IsIgnore { get; set; }

        public bool IsTimeoutOrNotParticipating => IsTimeout || IsNotParticipating;

        /// <summary>The reply came from the target itself.</summary>
        public bool IsTargetIP => ReplyAddress != null && TargetAddress != null && ReplyAddress.Equals(TargetAddress);

        public override string ToString()
        {
            return CollectorID + " " + TraceDateTime.ToString("o") + " hop " + Hop + (IsTargetProbe ? " (target)" : "") +
                   " -> " + (ReplyAddress?.ToString() ?? "-") + " " + Latency + "ms";
        }
    }
}
