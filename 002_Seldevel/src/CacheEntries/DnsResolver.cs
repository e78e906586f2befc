using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CacheEntries
{
    /// <summary>
    /// Defines how to perform simple host lookups asynchronously .
    /// </summary>
    public interface DnsResolver
    {
        /// <summary>
        /// AsyncGetHostByAddr connections are used to initiate an
        /// asynchronous reverse DNS lookup on an IP address to determine
        /// hostnames.
        /// </summary>
        /// <param name="address">Address to Reverse
        /// lookup.</param>
        /// <returns>Any hostnames found</returns>
        Task<string[]?> ReverseLookupAsync(IPAddress address, bool hostNameOnly);

        /// <summary>
        /// Asynchronous forward DNS lookups are used to determine the
        /// IP addresses assigned to a given hostname.
        /// </summary>
        /// <param name="hostname">Fully qualified domain name to
        /// forward lookup.</param>
        /// <returns>Any IPAddresses found</returns>
        Task<IPAddress[]?> ForwardLookupAsync(string hostname, AddressFamily addressFamily);
    }
}
