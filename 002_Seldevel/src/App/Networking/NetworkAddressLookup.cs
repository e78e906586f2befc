using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace App.Networking
{
    /// <summary>Finds the addresses a network interface holds.</summary>
    public static class NetworkAddressLookup
    {
        /// <summary>
        /// The interface's unicast address of the family (for IPv6 a global one before a
        /// link-local one); null when it has none.
        /// </summary>
        public static IPAddress GetInterfaceAddress(NetworkInterface networkInterface, AddressFamily addressFamily)
        {
            if (networkInterface == null)
                return null;
            IPInterfaceProperties properties;
            try
            {
                properties = networkInterface.GetIPProperties();
            }
            catch (NetworkInformationException)
            {
                return null;
            }
            var addresses = properties.UnicastAddresses
                .Select(u => u.Address)
                .Where(a => a != null && a.AddressFamily == addressFamily)
                .ToList();
            if (addressFamily == AddressFamily.InterNetworkV6)
            {
                var global = addresses.FirstOrDefault(a => !a.IsIPv6LinkLocal && !a.IsIPv6SiteLocal);
                if (global != null)
                    return global;
            }
            return addresses.FirstOrDefault();
        }
    }
}
