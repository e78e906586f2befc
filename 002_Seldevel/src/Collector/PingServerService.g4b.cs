using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Seldevel.NetworkDiscovery;

namespace Collector
{
    public partial class PingServerService
    {
        private SidekickDeviceFinder deviceFinder;

        /// <summary>The finder behind sidekick target names, made on first use.</summary>
        private SidekickDeviceFinder deviceFinderFactory() => deviceFinder ?? (deviceFinder = new SidekickDeviceFinder());

        /// <summary>The devices of a sidekick lookup as the JSON text the hub expects (missing entries dropped).</summary>
        private static string A(IEnumerable<DiscoveredDeviceInfoDTO> devices)
        {
            return JsonConvert.SerializeObject((devices ?? Enumerable.Empty<DiscoveredDeviceInfoDTO>()).Where(d => d != null).ToArray());
        }

        /// <summary>A hub/cloud service that could not be reached is reported through the error callback.</summary>
        private void HandleReachabilityException(global::Events2.ServiceException ex)
        {
            errorCallback?.Invoke(ex);
        }
    }
}
