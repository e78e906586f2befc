using System.Reflection;
using DataCollection;
using MagHubShared.Data_Transfer_Objects;

namespace Seldevel.Controller
{
    /// <summary>
    /// What an agent needs to link itself to a cloud account: the licence it runs under, its
    /// machine, its name, the config link's ID and the role it takes.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class CloudConnectAgentConfig : ICloudConnectAgentConfig
    {
        public string MachineID { get; set; }

        public string AgentName { get; set; }

        public string ConfigLinkID { get; set; }

        public string LicenseKey { get; set; }

        public MagHubConfigMode ClientMode { get; set; } = MagHubConfigMode.CerebroSentinel;
    }
}
