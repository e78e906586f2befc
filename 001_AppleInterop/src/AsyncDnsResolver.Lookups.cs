using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Apple.Interop
{
    /// <summary>
    /// The resolver under the names the engine knows it by: the trace engine's
    /// <see cref="CacheEntries.DnsResolver"/> (hop names, target addresses) and the address
    /// resolver of <see cref="App.Networking.IAddressResolver"/>. Reverse lookups go through the
    /// resolver's queue; forward lookups keep the requested address family.
    /// </summary>
    public partial class AsyncDnsResolver
    {
        public async Task<string[]?> ReverseLookupAsync(IPAddress address, bool hostNameOnly)
        {
            var names = await QueueResolve(address, false);
            if (names == null || !hostNameOnly)
                return names;
            return names.Where(n => !IPAddress.TryParse(n, out _)).ToArray();
        }

        public async Task<IPAddress[]?> ForwardLookupAsync(string hostname, AddressFamily addressFamily)
        {
            var addresses = await ResolveNameAsync(hostname, addressFamily);
            if (addresses == null || addressFamily == AddressFamily.Unspecified)
                return addresses;
            return addresses.Where(a => a.AddressFamily == addressFamily).ToArray();
        }

        public Task<string[]> ResolveAsync(IPAddress address, bool forceRefresh) => QueueResolve(address, false);

        /// <summary>The addresses of a name (the short name the collector's dynamic-DNS check calls).</summary>
        public async Task<IPAddress[]> A(string hostname, AddressFamily addressFamily) => await ForwardLookupAsync(hostname, addressFamily) ?? new IPAddress[0];
    }
}
