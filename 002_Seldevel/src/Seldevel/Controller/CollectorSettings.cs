using System;
using System.Reflection;
using System.Text;
using Seldevel.Settings;

namespace Seldevel.Controller
{
    /// <summary>
    /// How a configuration traces: the packet type, the interval between traces, and what each
    /// probe looks like (size, timeout, delay between hops, TOS byte, payload, fragmentation, the
    /// interface to send on, and the packet generator's own settings).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class CollectorSettings : SettingsBase
    {
        /// <summary>ID of the packet generator; empty is replaced by the ICMP generator at start.</summary>
        [Setting("")]
        public string PingTypeID { get; set; }

        [Setting(2.5)]
        public TimeSpan TraceInterval { get; set; }

        [Setting(56)]
        public int PacketSize { get; set; }

        [Setting(3)]
        public TimeSpan Timeout { get; set; }

        [Setting(0.025)]
        public TimeSpan InterHopDelay { get; set; }

        [Setting(0)]
        public byte TosDSCPHeaderByte { get; set; }

        /// <summary>Text carried in each probe's payload.</summary>
        [Setting("")]
        public string Cargo { get; set; }

        [Setting(false)]
        public bool AllowPacketFragmentation { get; set; }

        /// <summary>Name of the interface probes leave by; empty lets the system route.</summary>
        [Setting("")]
        public string NetworkInterface { get; set; }

        /// <summary>Seconds of samples aggregated into one stored bucket; -1 keeps every sample.</summary>
        [Setting(-1)]
        public int AggregationBucketSize { get; set; }

        /// <summary>The packet generator's own settings object (see PacketGenInfo.CreateSettings).</summary>
        public object PacketGenSettings { get; set; }

        public byte[] GetCargoValue()
        {
            return string.IsNullOrEmpty(Cargo) ? new byte[0] : Encoding.UTF8.GetBytes(Cargo);
        }
    }
}
