using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Seldevel.PacketGenerator
{
    /// <summary>The machine's running IPv4 interfaces, as the packet generators name them (see PacketGeneratorBase.InterfaceAddress).</summary>
    public static class NetworkInterfaceProvider
    {
        public static List<INetworkInterfaceData> GetInterfaces(Action<Exception> onError)
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                && n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork))
                    .Select(n => (INetworkInterfaceData)new NetworkInterfaceData { ID = n.Id, DisplayName = n.Name })
                    .ToList();
            }
            catch (NetworkInformationException ex)
            {
                onError?.Invoke(ex);
                return new List<INetworkInterfaceData>();
            }
        }
    }
}
