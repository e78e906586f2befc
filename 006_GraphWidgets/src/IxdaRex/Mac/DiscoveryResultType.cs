using System.Collections.Generic;
using System.Linq;
using System.Net;
using Seldevel.NetworkDiscovery.Model;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The devices found by one discovery, one per address in the order found. Each finding is
    /// merged into the device of its address, and the change (added, or updated at its index) is
    /// returned for the view.
    /// </summary>
    public class DiscoveryResultType
    {
        private readonly object gate = new object();
        private readonly List<DiscoveredDevice> devices = new List<DiscoveredDevice>();
        private readonly Dictionary<IPAddress, int> indexByAddress = new Dictionary<IPAddress, int>();

        public int Count
        {
            get
            {
                lock (gate)
                    return devices.Count;
            }
        }

        public void Clear()
        {
            lock (gate)
            {
                devices.Clear();
                indexByAddress.Clear();
            }
        }

        /// <summary>Copies of the devices, in list order.</summary>
        public List<DiscoveredDevice> Snapshot()
        {
            lock (gate)
                return devices.Select(d => d.Clone()).ToList();
        }

        public CollectionChangedArgs Report(DiscoveredDevice finding)
        {
            lock (gate)
            {
                if (indexByAddress.TryGetValue(finding.IPAddress, out var index))
                {
                    devices[index].Merge(finding);
                    return new CollectionChangedArgs(CollectionChangeKind.Update, index, devices[index].Clone());
                }
                var device = finding.Clone();
                devices.Add(device);
                indexByAddress[device.IPAddress] = devices.Count - 1;
                return new CollectionChangedArgs(CollectionChangeKind.Add, devices.Count - 1, device.Clone());
            }
        }
    }
}
