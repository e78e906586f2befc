using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AppShell;
using NLog;
using Seldevel.Controller;
using Seldevel.NetworkDiscovery.Model;

namespace IxdaRex.Mac
{
    /// <summary>
    /// Local network discovery for the device discovery window. On this computer it sweeps the
    /// local networks by ping, reads the ARP table and sends Zeroconf and SSDP queries, by the methods
    /// enabled, then looks up the names of the devices found. On a sentinel agent it asks the ping
    /// server to start discovery there (StartLndOnSentinel) and takes the devices the sentinel sends
    /// back (SentinelLndDeviceDataReceived) until stopped.
    /// </summary>
    public class DiscoveryViewModel
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private static readonly TimeSpan PingTimeout = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan ListenTime = TimeSpan.FromSeconds(3);
        private const int ParallelPings = 64;

        private readonly DiscoveryTargetType localTarget;
        private readonly DiscoveryResultType results;
        private readonly DiscoveryServices services;
        private readonly object gate = new object();
        private CancellationTokenSource runCancel;
        private Task runTask = Task.CompletedTask;
        private List<DiscoveryTargetType> agents;
        private IPingServer lndServer;
        private DiscoveryTargetType lndAgent;
        private string lndRequestGuid;

        public DiscoveryViewModel(DiscoveryTargetType localTarget, DiscoveryResultType results, DiscoveryServices services)
        {
            this.localTarget = localTarget;
            this.results = results;
            this.services = services;
            agents = new List<DiscoveryTargetType> { localTarget };
            SelectedAgent = localTarget;
            SubnetPingMethod = new DiscoveryMethod(DiscoveryProtocol.SubnetPing, StringConstants.METHOD_SUBNET_PING, OnMethodToggled);
            ZeroconfMethod = new DiscoveryMethod(DiscoveryProtocol.Zeroconf, StringConstants.METHOD_ZEROCONF, OnMethodToggled);
            SsdpMethod = new DiscoveryMethod(DiscoveryProtocol.Ssdp, StringConstants.METHOD_SSDP, OnMethodToggled);
            ArpMethod = new DiscoveryMethod(DiscoveryProtocol.Arp, StringConstants.METHOD_ARP, OnMethodToggled);
        }

        public static DiscoveryViewModel Create<TTarget, TResult, TServices>()
            where TTarget : DiscoveryTargetType, new()
            where TResult : DiscoveryResultType, new()
            where TServices : DiscoveryServices, new()
            => new DiscoveryViewModel(new TTarget(), new TResult(), new TServices());

        public event Action<Exception> RunDiscoveryExceptionEvent;
        public event Action<DiscoveryMethod> ProtocolEnabledToggledEvent;
        public event Action RunningToggledEvent;
        public event Action<CollectionChangedArgs> CollectionChangedEvent;

        public DiscoveryMethod SubnetPingMethod { get; }
        public DiscoveryMethod ZeroconfMethod { get; }
        public DiscoveryMethod SsdpMethod { get; }
        public DiscoveryMethod ArpMethod { get; }

        public IEnumerable<DiscoveryMethod> DiscoveryMethods => new[] { SubnetPingMethod, ZeroconfMethod, SsdpMethod, ArpMethod };

        public bool Running { get; private set; }

        /// <summary>This computer, then the online sentinel agents.</summary>
        public IReadOnlyList<DiscoveryTargetType> Agents => agents;

        public DiscoveryTargetType SelectedAgent { get; set; }

        /// <summary>The CSV lines of the devices found, in the order found; null before any was found.</summary>
        public List<string> Devices
        {
            get
            {
                var found = results.Snapshot();
                if (found.Count == 0)
                    return null;
                var separator = IdentityCsv.Instance().A;
                return found.Select(d => string.Join(separator, d.ToDelimitedStringArray())).ToList();
            }
        }

        /// <summary>Refreshes the agent list from the ping server's sentinels (online ones only).</summary>
        public async Task AddOrRefreshAgentDevicesAsync()
        {
            var list = new List<DiscoveryTargetType> { localTarget };
            var server = AppDelegate.PingServer;
            if (server != null)
            {
                try
                {
                    if (await server.IsSentinelEnabledAsync().ConfigureAwait(false))
                    {
                        var sentinels = await server.GetSentinels().ConfigureAwait(false);
                        list.AddRange((sentinels ?? Enumerable.Empty<ClientSentinelInfo>())
                            .Where(s => s.IsOnline)
                            .Select(DiscoveryTargetType.ForSentinel));
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn(ex);
                }
            }
            var selected = SelectedAgent;
            agents = list;
            SelectedAgent = list.FirstOrDefault(a => a.SentinelID == selected?.SentinelID) ?? localTarget;
        }

        /// <summary>Starts a discovery, or stops the one running.</summary>
        public Task ToggleRunDiscoveryAsync()
        {
            lock (gate)
            {
                if (Running)
                    return CancelRunDiscoveryAsync();
                Running = true;
                runCancel = new CancellationTokenSource();
            }
            results.Clear();
            RunningToggledEvent?.Invoke();
            var agent = SelectedAgent ?? localTarget;
            var token = runCancel.Token;
            runTask = agent.IsLocal ? RunLocalAsync(agent, token) : StartOnSentinelAsync(agent);
            return runTask;
        }

        public async Task CancelRunDiscoveryAsync()
        {
            CancellationTokenSource cancel;
            lock (gate)
            {
                if (!Running)
                    return;
                cancel = runCancel;
            }
            cancel?.Cancel();
            if (lndAgent != null)
            {
                await StopOnSentinelAsync().ConfigureAwait(false);
                SetStopped();
            }
            else
            {
                try
                {
                    await runTask.ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private void OnMethodToggled(DiscoveryMethod method) => ProtocolEnabledToggledEvent?.Invoke(method);

        private void Report(DiscoveredDevice finding)
        {
            var change = results.Report(finding);
            CollectionChangedEvent?.Invoke(change);
        }

        private void Report(DiscoveredDevice finding, DiscoveryProtocol protocol)
        {
            finding.AddProtocol(protocol.ToString());
            Report(finding);
        }

        private async Task RunLocalAsync(DiscoveryTargetType target, CancellationToken cancel)
        {
            try
            {
                var work = new List<Task>();
                if (ArpMethod.Enabled)
                    work.Add(Task.Run(async () =>
                    {
                        foreach (var device in await services.ReadArpTableAsync(cancel).ConfigureAwait(false))
                            Report(device, DiscoveryProtocol.Arp);
                    }, cancel));
                if (ZeroconfMethod.Enabled)
                    work.Add(Task.Run(() => services.QueryZeroconfAsync(d => Report(d, DiscoveryProtocol.Zeroconf), ListenTime, cancel), cancel));
                if (SsdpMethod.Enabled)
                    work.Add(Task.Run(() => services.QuerySsdpAsync(d => Report(d, DiscoveryProtocol.Ssdp), ListenTime, cancel), cancel));
                if (SubnetPingMethod.Enabled)
                    work.Add(Task.Run(() => SweepAsync(target, cancel), cancel));
                await Task.WhenAll(work).ConfigureAwait(false);

                // a sweep fills the ARP table: read it again for the MAC addresses of the hosts that answered
                if (ArpMethod.Enabled && SubnetPingMethod.Enabled)
                {
                    foreach (var device in await services.ReadArpTableAsync(cancel).ConfigureAwait(false))
                        Report(device, DiscoveryProtocol.Arp);
                }

                await LookupHostNamesAsync(cancel).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                RunDiscoveryExceptionEvent?.Invoke(ex);
            }
            finally
            {
                SetStopped();
            }
        }

        private async Task SweepAsync(DiscoveryTargetType target, CancellationToken cancel)
        {
            using (var slots = new SemaphoreSlim(ParallelPings))
            {
                var pings = new List<Task>();
                foreach (var address in target.GetSweepAddresses(services))
                {
                    await slots.WaitAsync(cancel).ConfigureAwait(false);
                    pings.Add(Task.Run(async () =>
                    {
                        try
                        {
                            var latency = await services.PingAsync(address, PingTimeout).ConfigureAwait(false);
                            if (!float.IsNaN(latency))
                                Report(new DiscoveredDevice(address) { LatencyMs = latency }, DiscoveryProtocol.SubnetPing);
                        }
                        finally
                        {
                            slots.Release();
                        }
                    }));
                }
                await Task.WhenAll(pings).ConfigureAwait(false);
            }
        }

        private async Task LookupHostNamesAsync(CancellationToken cancel)
        {
            var unnamed = results.Snapshot().Where(d => string.IsNullOrEmpty(d.Hostname)).ToList();
            var lookups = unnamed.Select(async d =>
            {
                var name = await services.GetHostNameAsync(d.IPAddress, cancel).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(name))
                    Report(new DiscoveredDevice(d.IPAddress) { Hostname = name });
            });
            await Task.WhenAll(lookups).ConfigureAwait(false);
        }

        private async Task StartOnSentinelAsync(DiscoveryTargetType agent)
        {
            var server = AppDelegate.PingServer;
            try
            {
                if (server == null)
                    throw new InvalidOperationException(nameof(IPingServer));
                lndServer = server;
                lndAgent = agent;
                lndRequestGuid = Guid.NewGuid().ToString();
                server.SentinelLndDeviceDataReceived += OnSentinelDevice;
                var accepted = await server.StartLndOnSentinel(agent.SentinelID.Value, lndRequestGuid,
                    ArpMethod.Enabled, SsdpMethod.Enabled, SubnetPingMethod.Enabled, ZeroconfMethod.Enabled).ConfigureAwait(false);
                if (!accepted)
                {
                    await StopOnSentinelAsync().ConfigureAwait(false);
                    SetStopped();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await StopOnSentinelAsync().ConfigureAwait(false);
                SetStopped();
                RunDiscoveryExceptionEvent?.Invoke(ex);
            }
        }

        private async Task StopOnSentinelAsync()
        {
            var server = lndServer;
            var agent = lndAgent;
            var guid = lndRequestGuid;
            lndServer = null;
            lndAgent = null;
            lndRequestGuid = null;
            if (server == null)
                return;
            server.SentinelLndDeviceDataReceived -= OnSentinelDevice;
            try
            {
                await server.StopLndOnSentinel(agent.SentinelID.Value, guid).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Warn(ex);
            }
        }

        private void OnSentinelDevice(ISentinelLndDeviceDataArgs e)
        {
            var agent = lndAgent;
            if (agent == null || e == null || e.SentinelID != agent.SentinelID || !IPAddress.TryParse(e.IP, out var address))
                return;
            var device = new DiscoveredDevice(address)
            {
                MACAddress = e.MacAddress,
                Vendor = e.MacVendorInfo,
                Hostname = e.Hostname,
                LatencyMs = e.ResponseLatency,
            };
            foreach (var p in e.DiscoveryProtocols ?? Array.Empty<string>())
                device.AddProtocol(p);
            foreach (var d in e.Descriptions ?? Array.Empty<string>())
                device.AddDescription(d);
            Report(device);
        }

        private void SetStopped()
        {
            lock (gate)
            {
                if (!Running)
                    return;
                Running = false;
                runCancel = null;
            }
            RunningToggledEvent?.Invoke();
        }
    }
}
