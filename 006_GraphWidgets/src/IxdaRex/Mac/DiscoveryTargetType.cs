using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Seldevel.Controller;

namespace IxdaRex.Mac
{
    /// <summary>
    /// Where a discovery runs: on this computer (its own networks are swept), or on a sentinel agent
    /// that runs it and sends the devices back through the hub (LndRequest / LndData).
    /// </summary>
    public class DiscoveryTargetType
    {
        /// <summary>Largest number of hosts swept per network; a wider network is swept in the /22 around this machine's address.</summary>
        public const int MaxHostsPerNetwork = 1022;

        public DiscoveryTargetType()
        {
        }

        public static DiscoveryTargetType ForSentinel(ClientSentinelInfo sentinel) => new DiscoveryTargetType
        {
            SentinelID = sentinel.ID,
            Name = sentinel.DisplayString,
        };

        /// <summary>The sentinel's hub id; null for this computer.</summary>
        public long? SentinelID { get; private set; }

        public bool IsLocal => SentinelID == null;

        public string Name { get; private set; } = StringConstants.AGENT_THIS_COMPUTER;

        public override string ToString() => Name;

        /// <summary>The IPv4 host addresses of this computer's networks (its own address included).</summary>
        public virtual IEnumerable<IPAddress> GetSweepAddresses(DiscoveryServices services)
        {
            var seen = new HashSet<IPAddress>();
            foreach (var nic in services.LocalInterfaces())
            {
                foreach (var ua in nic.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily != AddressFamily.InterNetwork || ua.IPv4Mask == null)
                        continue;
                    foreach (var ip in HostsOf(ua.Address, ua.IPv4Mask))
                    {
                        if (seen.Add(ip))
                            yield return ip;
                    }
                }
            }
        }

        internal static IEnumerable<IPAddress> HostsOf(IPAddress address, IPAddress mask)
        {
            uint ip = ToUInt(address);
            uint m = ToUInt(mask);
            int prefix = 32 - CountTrailingZeros(m);
            if (prefix < 22)
            {
                prefix = 22;
                m = uint.MaxValue << (32 - prefix);
            }
            if (prefix >= 31)
            {
                yield return address;
                yield break;
            }
            uint network = ip & m;
            uint broadcast = network | ~m;
            for (uint host = network + 1; host < broadcast; host++)
                yield return FromUInt(host);
        }

        private static int CountTrailingZeros(uint value)
        {
            if (value == 0)
                return 32;
            int n = 0;
            while ((value & 1) == 0)
            {
                value >>= 1;
                n++;
            }
            return n;
        }

        private static uint ToUInt(IPAddress address)
        {
            var b = address.GetAddressBytes();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static IPAddress FromUInt(uint value) =>
            new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
    }
}
