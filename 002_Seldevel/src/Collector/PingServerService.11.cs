/*
 * Finds a measurement target by starting a short trace to each eligible discovered device, waiting
 * for samples, then reading each trace's quality stats and picking the lowest latency, with lower
 * packet loss breaking ties. DiscoverDevicesAsync gathers candidates and hands them to
 * SelectDeviceAsync, which opens and later closes one collector per device.
 * LookupSidekickTargetAsync either runs that selection or does a plain lookup by the requested
 * name. Client alert events go to optional async delegates, and nothing happens when a delegate is
 * unset.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;

using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;

using App.Strings;

namespace Collector
{
    public partial class PingServerService : Remoting.RemotableService, Seldevel.Controller.IPingServer, Seldevel.Controller.IPingServerSettings, System.IDisposable
    {
        public async Task<System.Collections.Generic.IEnumerable<Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO>> DiscoverDevicesAsync()
        {
            // The IP strings of this first result are passed to IsEligibleDevice for each device
            // in the second result, which decides which devices become candidates.
            System.Collections.Generic.IEnumerable<Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO> knownDevices = await (deviceFinderFactory().FindAsync(StringTable.GetString233()));
            System.Collections.Generic.IEnumerable<Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO> foundDevices = await (deviceFinderFactory().FindAsync(StringTable.gz()));
            Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO[] candidates = foundDevices.Where((Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO device) => IsEligibleDevice(device, knownDevices.Select((Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO known) => known.IPString))).ToArray();
            // With no candidates the method returns null rather than an empty array, and the
            // lookup caller falls back to an empty array.
            if (!candidates.Any())
            {
                return null;
            }
            string targetIp = await (SelectDeviceAsync(candidates, TimeSpan.FromSeconds(10.0)));
            // The returned array always has exactly one element, which is null if no candidate's
            // IPString text equals the chosen address string.
            Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO match = candidates.FirstOrDefault((Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO device) => device.IPString.Equals(targetIp));
            return new Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO[1] { match };
        }

        private async Task<string> SelectDeviceAsync(Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO[] devices, TimeSpan timeout)
        {
            // The start time is taken before any trace opens, so the later stats query covers the
            // whole sampling window.
            DateTime start = DateTime.UtcNow;
            Dictionary<Seldevel.Controller.ICollector, Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO> dic = new Dictionary<Seldevel.Controller.ICollector, Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO>(devices.Length);
            Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO[] array = devices;
            for (int i = 0; i < array.Length; i++)
            {
                Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO device = array[i];
                string traceName = Seldevel.Utils.GuidExtensions.NewBase32Guid();
                // Each trace samples every half second under a fresh unique name, and the returned
                // string is used as the collector id.
                string text = await CreateNewTraceAsync(device.IPString, IPAddress.Parse(device.IPString), StringTable.GetString10(), StringTable.GetString10(), TimeSpan.FromSeconds(0.5), traceName, true);
                string collectorId = text;
                Seldevel.Controller.ICollector coll = await (GetCollectorByIDAsync(collectorId));
                // The indexer overwrites rather than throws, so if the same collector came back
                // twice only the last device is kept for it.
                dic[coll] = device;
            }
            array = null;
            // This wait is the sampling period; without it the stats query would cover almost no
            // samples.
            await Task.Delay(timeout);
            Seldevel.Model.IHostStatDef[] stats = GetAllHostStatDefs();
            // Only stat definitions whose auto-collect checker returns true when given a null
            // session list are kept and requested.
            stats = stats.Where((Seldevel.Model.IHostStatDef statDef) => statDef.GetAutoCollectDesireChecker()((System.Collections.Generic.IReadOnlyCollection<Seldevel.Collectors.ISessionCollector>)null)).ToArray();
            ValueTuple<Seldevel.Controller.ICollector, float, int>[] results = new ValueTuple<Seldevel.Controller.ICollector, float, int>[dic.Count];
            for (int i = 0; i < dic.Count; i++)
            {
                Seldevel.Controller.ICollector collector = dic.Keys.ElementAt(i);
                Seldevel.Model.IRouteHostStats hostStats = await (collector.GetTraceStatsByHostIDsAsync(new int[1] { collector.TargetHost.HostID }, start, DateTime.UtcNow, stats.Select((Seldevel.Model.IHostStatDef statDef) => statDef.StatTypeID).ToArray()));
                hostStats.SetStatDefs(new CacheEntries.HostInfo((System.Collections.Generic.IEnumerable<Seldevel.Model.IHostStatDef>)stats));
                // Stats[0] is the single host that was requested. First throws if no kept
                // definition is a NumericQuality stat whose name contains "Packet Loss", and the
                // same applies to "Latency" below.
                float packetLoss = hostStats.Stats[0].GetValue<float>(stats.First((Seldevel.Model.IHostStatDef statDef) => statDef.StatCategory == Seldevel.Collectors.StatCategory.NumericQuality && statDef.DisplayName.Contains("Packet Loss")), 0f);
                int latency = hostStats.Stats[0].GetValue<int>(stats.First((Seldevel.Model.IHostStatDef statDef) => statDef.StatCategory == Seldevel.Collectors.StatCategory.NumericQuality && statDef.DisplayName.Contains("Latency")), 0);
                results[i] = (collector, packetLoss, latency);
            }
            // Every trace is closed before the pick is made, so no collector outlives this call.
            foreach (KeyValuePair<Seldevel.Controller.ICollector, Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO> item in dic)
            {
                await (item.Key.CloseAsync(false));
            }
            // For example, (A, 0.0, 30) and (B, 5.0, 20) give B, because latency is compared
            // first. If latencies are equal, the lower packet loss wins.
            return results.OrderBy((ValueTuple<Seldevel.Controller.ICollector, float, int> result) => result.Item3).ThenBy((ValueTuple<Seldevel.Controller.ICollector, float, int> result) => result.Item2).First().Item1.TargetHost.IPAddress.ToString();
        }

        public async Task<SidekickTargetLookupResultMessage> LookupSidekickTargetAsync(SidekickTargetLookupMessage request)
        {
            Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO[] devices = new Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO[0];
            // Only this special name triggers trace-based selection. Any other name is passed
            // straight through as the lookup key.
            if (request.SpecialName.Equals(StringTable.GetString233()))
            {
                devices = (await (DiscoverDevicesAsync()))?.ToArray() ?? devices;
            }
            else
            {
                devices = (await (deviceFinderFactory().FindAsync(request.SpecialName))).ToArray();
            }
            return new SidekickTargetLookupResultMessage
            {
                LndDevices = A((System.Collections.Generic.IEnumerable<Seldevel.NetworkDiscovery.DiscoveredDeviceInfoDTO>)devices),
                SpecialName = request.SpecialName
            };
        }

        public async Task HandleClientAlertAsync(Seldevel.Alerts.IClientAlertActionEventArgs args)
        {
            if (akq != null)
            {
                await (akq(args));
            }
        }

        public async Task HandleClientAlertActionAsync(Seldevel.Alerts.IClientAlertActionEventArgs args)
        {
            if (akR != null)
            {
                await (akR(args));
            }
        }
    }
}
