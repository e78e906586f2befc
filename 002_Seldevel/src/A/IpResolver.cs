using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CacheEntries;
using Events;

namespace A
{
    /// <summary>
    /// Finds the address of a scan target: the address it was given as, or else the first address
    /// the resolver returns for its name in the family the target asks for.
    /// </summary>
    public static class IpResolver
    {
        public static async Task<IPAddress> a(DnsResolver resolver, Events.HostInfo target)
        {
            IPAddress given = target.E();
            if (given != null && !AddressClassifier.IsEmpty(given))
            {
                return given;
            }

            AddressFamily family;
            switch (target.C())
            {
                case Outcome.Choice2:
                    family = AddressFamily.InterNetworkV6;
                    break;
                case Outcome.Choice3:
                    family = AddressFamily.InterNetwork;
                    break;
                default:
                    family = AddressFamily.Unspecified;
                    break;
            }

            IPAddress[] found = await resolver.ForwardLookupAsync(target.b(), family).ConfigureAwait(false);
            IPAddress address = found?.FirstOrDefault(item => item != null && !AddressClassifier.IsEmpty(item));
            if (address == null)
            {
                throw new SocketException((int)SocketError.HostNotFound);
            }
            return address;
        }
    }
}
