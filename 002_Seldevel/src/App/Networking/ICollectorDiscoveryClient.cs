using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace App.Networking
{
    /// <summary>
    /// This interface represents methods that can be used by a program to perform collector 
    /// discovery through the client process.
    /// </summary>
    public interface ICollectorDiscoveryClient: IDisposable
    {
        /// <summary>
        /// Start discovery of SNP agents
        /// </summary>
        /// <param name="hostAddress">The <see cref="IPAddress"/> of the host that calls this
        /// function.</param>
        /// <param name="subnetMask">The subnetMask used by this app and it's host.  This
        /// value is used to restrict discovery to this subnet.</param>
        /// <param name="ageLimit">The maximum cycles a collector will be retained before being
        /// removed.  This is useful for filtering out stale collector discoveries.</param>
        /// <param name="cyclePeriod">The pause between each discovery iteration.</param>
        /// <param name="cancelDiscoveryHandler">A <seealso cref="CancellationToken"/> that is set
        /// when the <see cref="Task"/> is canceled.  Cancelling a discovery does not remove
        /// previously discovered collectors.</param>
        Task<by?> DiscoverAsync(IPAddress hostAddress, IPAddress subnetMask, byte ageLimit, byte subnetLimit, int cyclePeriod, byte[] toolKey, CancellationToken cancelDiscoveryHandler);
    }
}
