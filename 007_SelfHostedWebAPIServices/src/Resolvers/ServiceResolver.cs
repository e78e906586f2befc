using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Resolvers
{
    /// <summary>
    /// Name resolution for targets typed in the web interface, and the split of a graph request
    /// into the bucket sizes it is answered in.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ServiceResolver
    {
        /// <summary>The most points one graph answer carries at one resolution.</summary>
        public const int MaxPointsPerRequest = 2000;

        /// <summary>The points in a quick low-resolution preview sent before the full answer.</summary>
        public const int LowResolutionPoints = 200;

        /// <summary>Resolves a host name to an address, IPv4 first; IPAddress.None when it has none.</summary>
        public async Task<IPAddress> ResolveAsync(string hostName)
        {
            if (string.IsNullOrWhiteSpace(hostName))
                return IPAddress.None;
            if (IPAddress.TryParse(hostName, out IPAddress parsed))
                return parsed;
            try
            {
                IPAddress[] addresses = await Dns.GetHostAddressesAsync(hostName);
                return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
                    ?? addresses.FirstOrDefault()
                    ?? IPAddress.None;
            }
            catch (SocketException)
            {
                return IPAddress.None;
            }
        }

        /// <summary>
        /// The bucket sizes (seconds) a graph request is answered in. A range that would hold more
        /// than MaxPointsPerRequest points at the asked size is answered at a coarser size; with
        /// allowLowResolution a coarse preview size comes first.
        /// </summary>
        public static IEnumerable<float> GetDataPointIntervals(float periodSeconds, float rangeSeconds, bool allowLowResolution)
        {
            if (periodSeconds <= 0)
                periodSeconds = 1;
            if (rangeSeconds < 0)
                rangeSeconds = 0;

            float size = periodSeconds;
            if (rangeSeconds / size > MaxPointsPerRequest)
                size = rangeSeconds / MaxPointsPerRequest;

            var sizes = new List<float>();
            if (allowLowResolution)
            {
                float preview = rangeSeconds / LowResolutionPoints;
                if (preview > size)
                    sizes.Add(preview);
            }
            sizes.Add(size);
            return sizes;
        }
    }
}
