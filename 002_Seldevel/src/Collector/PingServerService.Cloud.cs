using System;
using System.Linq;
using System.Threading.Tasks;
using A;
using App.Strings;
using Seldevel.Controller;
using Seldevel.Model;

namespace Collector
{
    /// <summary>
    /// The cloud hub members of IPingServer: whether this instance is a Magneto (cloud) server or a
    /// sentinel (agent), and the calls forwarded to the hub service. With no hub service (not
    /// configured) the checks answer "not enabled" and the hub calls throw.
    /// </summary>
    public partial class PingServerService
    {
        private MagHubService RequireHub()
        {
            if (hubService == null) throw new Exception(StringTable.GetCachedString1676());
            return hubService;
        }

        public bool IsMagnetoEnabled() => hubService?.MagnetoClient != null;

        public Task<bool> IsMagnetoEnabledAsync() => Task.FromResult(IsMagnetoEnabled());

        public Task<bool> IsSentinelEnabledAsync()
        {
            return Task.FromResult(hubService?.SentinelClient != null || (settingStorage.GetServerSettings().CloudServerSettings?.IsSentinelClient ?? false));
        }

        /// <summary>The cloud page is offered when cloud connect is set up either way.</summary>
        public bool GetDisplayCloudConnectPage()
        {
            var cloud = settingStorage.GetServerSettings().CloudServerSettings;
            return IsMagnetoEnabled() || (cloud != null && (cloud.IsSentinelClient || !string.IsNullOrEmpty(cloud.AgentLinkID)));
        }

        public CloudConnectAgentConfig GetAgentConfigSettings()
        {
            var cloud = settingStorage.GetServerSettings().CloudServerSettings;
            return new CloudConnectAgentConfig
            {
                AgentName = cloud?.AgentName,
                ConfigLinkID = cloud?.AgentLinkID,
                MachineID = RegistrationIdentifier.Get()
            };
        }

        public Task<string> GetNewAgentConfigLink()
        {
            return RequireHub().GetNewAgentConfigLink(settingStorage.GetServerSettings().CloudServerSettings.SentinelConfigProtocolUrl);
        }

        public async Task<string> EnableMagnetoFromLicense(string magnetoName)
        {
            var license = GetLicenseKey?.Invoke();
            var enabled = await RequireHub().EnableMagnetoFromLicense(license, magnetoName, RegistrationIdentifier.Get());
            if (enabled)
                akP?.Invoke(new CloudConnectConfigChangedArgs { MagnetoEnabled = true, SentinelEnabled = false });
            return enabled ? magnetoName : null;
        }

        /// <summary>The licence key the hub is asked to enable a Magneto server with (set by the owner).</summary>
        public Func<string> GetLicenseKey { get; set; }

        public Task<string> TestMagnetoConfiguration(string configUrl)
        {
            return RequireHub().TestClientConnectionConfiguration(configUrl, RegistrationIdentifier.Get(), MagHubShared.Data_Transfer_Objects.MagHubConfigMode.Magneto);
        }

        /// <summary>The id part (after the last '/') of a sentinel's config link.</summary>
        public async Task<string> GetSentinelConfigLinkID(string sentinelUniqueID)
        {
            var link = await GetSentinelConfigLink(sentinelUniqueID);
            return link?.Substring(link.LastIndexOf('/') + 1);
        }

        public async Task UseMagHubConfigUrlAsync(string url, bool overrideMessaging = false)
        {
            if (await settingStorage.UseMagHubConfigUrlAsync(url))
            {
                RequireHub().UpdateMagHubClients(true);
                akP?.Invoke(new CloudConnectConfigChangedArgs { MagnetoEnabled = IsMagnetoEnabled(), SentinelEnabled = await IsSentinelEnabledAsync() });
            }
        }

        public Task<ISentinelConnectionInfo> GetSentinelConnectionInfo()
        {
            var client = hubService?.SentinelClient;
            ISentinelConnectionInfo info = new SentinelConnectionInfo
            {
                ConnectionState = client?.ConnectionState ?? default,
                OpenSentinelSessions = legacySessions.Count,
                LastConnectionErrorMessage = client?.LastConnectionErrorMessage
            };
            return Task.FromResult(info);
        }

        public Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo()
        {
            var client = hubService?.MagnetoClient;
            IMagnetoConnectionInfo info = new MagnetoConnectionInfo
            {
                ConnectionState = client?.ConnectionState ?? default,
                OpenMagnetoSessions = collectorSessions.Values.Count(c => c.Mode == CollectorMode.Magneto),
                LastConnectionErrorMessage = client?.LastConnectionErrorMessage,
                MagnetoUniqueId = client?.MagnetoUniqueID
            };
            return Task.FromResult(info);
        }
    }
}
