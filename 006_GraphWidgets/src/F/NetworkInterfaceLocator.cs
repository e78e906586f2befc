using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace F
{
	/// <summary>
	/// Finds the network interface a trace to an address leaves by: the interface holding the local
	/// address the system routes the target from.
	/// </summary>
	public static class NetworkInterfaceLocator
	{
		/// <summary>
		/// The interface a traceroute to <paramref name="target"/> uses; when the route can't be asked
		/// (no target, no route), the first working non-loopback interface of the target's address family.
		/// </summary>
		public static NetworkInterface GetNetworkInterfaceForTraceroute(IPAddress target)
		{
			var interfaces = NetworkInterface.GetAllNetworkInterfaces()
				.Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.ToList();
			var family = target?.AddressFamily ?? AddressFamily.InterNetwork;
			var local = GetLocalAddressFor(target);
			if (local != null)
			{
				var byAddress = interfaces.FirstOrDefault(n => n.GetIPProperties().UnicastAddresses.Any(u => u.Address.Equals(local)));
				if (byAddress != null)
				{
					return byAddress;
				}
			}
			return interfaces.FirstOrDefault(n => n.GetIPProperties().UnicastAddresses.Any(u => u.Address.AddressFamily == family))
				?? interfaces.FirstOrDefault();
		}

		// Connecting a datagram socket sends nothing; it only makes the system pick the route and so
		// the local address.
		private static IPAddress GetLocalAddressFor(IPAddress target)
		{
			if (target == null)
			{
				return null;
			}
			try
			{
				using (var socket = new Socket(target.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
				{
					socket.Connect(new IPEndPoint(target, 33434));
					return (socket.LocalEndPoint as IPEndPoint)?.Address;
				}
			}
			catch (SocketException)
			{
				return null;
			}
		}
	}
}
