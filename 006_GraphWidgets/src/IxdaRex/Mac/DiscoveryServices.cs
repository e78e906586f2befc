using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.NetworkDiscovery.Model;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The network probes behind device discovery and name lookups: ping, reverse and forward DNS,
    /// the ARP neighbour table, a Zeroconf (mDNS service browse) query and an SSDP search.
    /// </summary>
    public class DiscoveryServices
    {
        private static readonly IPEndPoint MdnsEndPoint = new IPEndPoint(new IPAddress(new byte[] { 224, 0, 0, 251 }), 5353);
        private static readonly IPEndPoint SsdpEndPoint = new IPEndPoint(new IPAddress(new byte[] { 239, 255, 255, 250 }), 1900);

        private static DiscoveryServices defaultServices;

        public static DiscoveryServices GetDefault() => defaultServices ?? (defaultServices = new DiscoveryServices());

        /// <summary>Round trip of one echo request in milliseconds, NaN when there was no reply.</summary>
        public virtual async Task<float> PingAsync(IPAddress address, TimeSpan timeout)
        {
            try
            {
                using (var ping = new Ping())
                {
                    var reply = await ping.SendPingAsync(address, (int)timeout.TotalMilliseconds).ConfigureAwait(false);
                    return reply.Status == IPStatus.Success ? reply.RoundtripTime : float.NaN;
                }
            }
            catch (PingException)
            {
                return float.NaN;
            }
        }

        /// <summary>The host's addresses by DNS.</summary>
        public virtual async Task<IPAddress[]> ResolveAsync(string host, CancellationToken cancel)
        {
            if (IPAddress.TryParse(host, out var literal))
                return new[] { literal };
            return await Dns.GetHostAddressesAsync(host, cancel).ConfigureAwait(false);
        }

        /// <summary>The address's name by reverse DNS, or null.</summary>
        public virtual async Task<string> GetHostNameAsync(IPAddress address, CancellationToken cancel)
        {
            try
            {
                var entry = await Dns.GetHostEntryAsync(address.ToString(), cancel).ConfigureAwait(false);
                var name = entry?.HostName;
                return string.IsNullOrEmpty(name) || name == address.ToString() ? null : name;
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>
        /// The IPv4 neighbours with a known MAC address (the kernel's ARP table), and this machine's
        /// own interface addresses with their MAC addresses.
        /// </summary>
        public virtual async Task<IList<DiscoveredDevice>> ReadArpTableAsync(CancellationToken cancel)
        {
            var found = new Dictionary<IPAddress, DiscoveredDevice>();
            void Add(IPAddress ip, string mac)
            {
                if (ip == null || string.IsNullOrEmpty(mac) || mac.Trim('0', ':', '-').Length == 0)
                    return;
                found[ip] = new DiscoveredDevice(ip) { MACAddress = mac.ToUpperInvariant() };
            }

            foreach (var nic in LocalInterfaces())
            {
                var mac = FormatMac(nic.GetPhysicalAddress());
                foreach (var ua in nic.GetIPProperties().UnicastAddresses.Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork))
                    Add(ua.Address, mac);
            }

            const string procArp = "/proc/net/arp";
            if (File.Exists(procArp))
            {
                // IP address, HW type, Flags, HW address, Mask, Device; flag 0x2 is a complete entry
                foreach (var line in (await File.ReadAllLinesAsync(procArp, cancel).ConfigureAwait(false)).Skip(1))
                {
                    var f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length >= 4 && IPAddress.TryParse(f[0], out var ip)
                        && int.TryParse(f[2].Replace("0x", string.Empty), System.Globalization.NumberStyles.HexNumber, null, out var flags)
                        && (flags & 0x2) != 0)
                        Add(ip, f[3]);
                }
            }
            else
            {
                // BSD arp: "? (192.168.1.1) at 0:11:22:33:44:55 on en0 ..."
                var output = await RunAsync("/usr/sbin/arp", "-an", cancel).ConfigureAwait(false);
                foreach (Match m in Regex.Matches(output ?? string.Empty, @"\((?<ip>[0-9.]+)\) at (?<mac>[0-9a-fA-F]{1,2}(:[0-9a-fA-F]{1,2}){5})"))
                {
                    if (IPAddress.TryParse(m.Groups["ip"].Value, out var ip))
                        Add(ip, string.Join(":", m.Groups["mac"].Value.Split(':').Select(p => p.PadLeft(2, '0'))));
                }
            }
            return found.Values.ToList();
        }

        /// <summary>Sends an mDNS browse for all DNS-SD services and reports each host that answers within <paramref name="listen"/>.</summary>
        public virtual Task QueryZeroconfAsync(Action<DiscoveredDevice> found, TimeSpan listen, CancellationToken cancel)
        {
            return MulticastQueryAsync(MdnsEndPoint, BuildMdnsServiceBrowseQuery(), listen, cancel, (from, data) =>
            {
                // a response (QR bit set) with at least one answer
                if (data.Length >= 12 && (data[2] & 0x80) != 0 && (data[6] << 8 | data[7]) > 0)
                    found(new DiscoveredDevice(from.Address));
            });
        }

        /// <summary>Sends an SSDP M-SEARCH for all devices and reports each responder, with its SERVER line as a description.</summary>
        public virtual Task QuerySsdpAsync(Action<DiscoveredDevice> found, TimeSpan listen, CancellationToken cancel)
        {
            var request = "M-SEARCH * HTTP/1.1\r\n" +
                          "HOST: " + SsdpEndPoint + "\r\n" +
                          "MAN: \"ssdp:discover\"\r\n" +
                          "MX: " + Math.Max(1, (int)listen.TotalSeconds - 1) + "\r\n" +
                          "ST: ssdp:all\r\n\r\n";
            return MulticastQueryAsync(SsdpEndPoint, Encoding.ASCII.GetBytes(request), listen, cancel, (from, data) =>
            {
                var device = new DiscoveredDevice(from.Address);
                foreach (var line in Encoding.UTF8.GetString(data).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var colon = line.IndexOf(':');
                    if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), "SERVER", StringComparison.OrdinalIgnoreCase))
                        device.AddDescription(line.Substring(colon + 1).Trim());
                }
                found(device);
            });
        }

        /// <summary>This machine's IPv4 interfaces that are up, loopback excluded.</summary>
        public virtual IEnumerable<NetworkInterface> LocalInterfaces()
        {
            NetworkInterface[] all;
            try
            {
                all = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException)
            {
                yield break;
            }
            foreach (var nic in all)
            {
                if (nic.OperationalStatus == OperationalStatus.Up
                    && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && nic.GetIPProperties().UnicastAddresses.Any(u => u.Address.AddressFamily == AddressFamily.InterNetwork))
                    yield return nic;
            }
        }

        private static async Task MulticastQueryAsync(IPEndPoint group, byte[] query, TimeSpan listen, CancellationToken cancel, Action<IPEndPoint, byte[]> onReply)
        {
            using (var client = new UdpClient(AddressFamily.InterNetwork))
            using (var window = CancellationTokenSource.CreateLinkedTokenSource(cancel))
            {
                client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);
                client.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
                try
                {
                    await client.SendAsync(query, query.Length, group).ConfigureAwait(false);
                }
                catch (SocketException)
                {
                    return; // no route for multicast: nothing to find this way
                }
                window.CancelAfter(listen);
                while (!window.IsCancellationRequested)
                {
                    UdpReceiveResult reply;
                    try
                    {
                        reply = await client.ReceiveAsync(window.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    onReply(reply.RemoteEndPoint, reply.Buffer);
                }
                cancel.ThrowIfCancellationRequested();
            }
        }

        private static byte[] BuildMdnsServiceBrowseQuery()
        {
            var packet = new List<byte>
            {
                0, 0, // id
                0, 0, // flags: standard query
                0, 1, // one question
                0, 0, 0, 0, 0, 0,
            };
            foreach (var label in "_services._dns-sd._udp.local".Split('.'))
            {
                packet.Add((byte)label.Length);
                packet.AddRange(Encoding.ASCII.GetBytes(label));
            }
            packet.Add(0);
            packet.AddRange(new byte[] { 0, 12 });     // PTR
            packet.AddRange(new byte[] { 0x80, 1 });   // IN, unicast response wanted
            return packet.ToArray();
        }

        private static string FormatMac(PhysicalAddress address)
        {
            var bytes = address?.GetAddressBytes();
            return bytes == null || bytes.Length != 6 ? null : string.Join(":", bytes.Select(b => b.ToString("X2")));
        }

        private static async Task<string> RunAsync(string file, string arguments, CancellationToken cancel)
        {
            if (!File.Exists(file))
                return null;
            var start = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                var output = await process.StandardOutput.ReadToEndAsync(cancel).ConfigureAwait(false);
                await process.WaitForExitAsync(cancel).ConfigureAwait(false);
                return output;
            }
        }
    }
}
