using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MagHubShared;
using Seldevel.NetworkDiscovery;
using Seldevel.NetworkDiscovery.Model;

namespace Collector
{
    /// <summary>
    /// Finds the devices behind a sidekick target name. A special name (SidekickSpecialNameLookupOptions)
    /// is looked up on the local network: the best-device name gives this machine's default gateways, the
    /// all-devices name every neighbour in the ARP table; each found device is pinged once for its latency.
    /// Any other name is resolved by DNS.
    /// </summary>
    public class SidekickDeviceFinder
    {
        private static readonly TimeSpan PingTimeout = TimeSpan.FromSeconds(1.0);

        private readonly IxdaRex.Mac.DiscoveryServices services;

        public SidekickDeviceFinder(IxdaRex.Mac.DiscoveryServices services = null)
        {
            this.services = services ?? IxdaRex.Mac.DiscoveryServices.GetDefault();
        }

        public async Task<IEnumerable<DiscoveredDeviceInfoDTO>> FindAsync(string name)
        {
            List<DiscoveredDevice> devices;
            if (SidekickSpecialNameLookupOptions.IsSidekickTarget(name))
            {
                devices = (await services.ReadArpTableAsync(CancellationToken.None).ConfigureAwait(false)).ToList();
                if (string.Equals(name?.Trim(), SidekickSpecialNameLookupOptions.BestDeviceName, StringComparison.OrdinalIgnoreCase))
                {
                    var gateways = GatewayAddresses();
                    devices = devices.Where(d => gateways.Contains(d.IPAddress)).ToList();
                }
            }
            else
            {
                IPAddress[] addresses;
                try
                {
                    addresses = await services.ResolveAsync(name?.Trim() ?? string.Empty, CancellationToken.None).ConfigureAwait(false);
                }
                catch (SocketException)
                {
                    addresses = new IPAddress[0];
                }
                var neighbours = (await services.ReadArpTableAsync(CancellationToken.None).ConfigureAwait(false)).ToDictionary(d => d.IPAddress);
                devices = addresses.Select(a => neighbours.TryGetValue(a, out var known) ? known : new DiscoveredDevice(a) { Hostname = name }).ToList();
            }
            await Task.WhenAll(devices.Select(async device => device.LatencyMs = await services.PingAsync(device.IPAddress, PingTimeout).ConfigureAwait(false))).ConfigureAwait(false);
            return devices.Select(d => d.ToDTO()).ToArray();
        }

        private HashSet<IPAddress> GatewayAddresses()
        {
            return new HashSet<IPAddress>(services.LocalInterfaces()
                .SelectMany(nic => nic.GetIPProperties().GatewayAddresses)
                .Select(g => g.Address)
                .Where(a => a != null && a.AddressFamily == AddressFamily.InterNetwork));
        }
    }
}
