using System.Collections.Generic;
using System.Reflection;
using Seldevel.Settings.Server;

namespace Seldevel.Settings
{
    /// <summary>
    /// What the engine stores: its configurations, the last workspace (squad), storage, the web
    /// interface, the cloud link and the session modes.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class ServerSettings : SettingsBase
    {
        private List<ServerConfiguration> configurations = new List<ServerConfiguration>();
        private CloudServerSettings cloudServerSettings = new CloudServerSettings();
        private WebServerSettings webServerSettings = new WebServerSettings();
        private AdHocSettings adHocSettings = new AdHocSettings();
        private DynamicDnsSettings dynamicDnsSettings = new DynamicDnsSettings();
        private EmailSettings emailSettings = new EmailSettings();

        public List<ServerConfiguration> Configurations { get => configurations; set => configurations = value ?? new List<ServerConfiguration>(); }

        /// <summary>ID of the configuration new traces use; empty means the first one.</summary>
        [Setting("")]
        public string DefaultConfigurationID { get; set; }

        [Setting("")]
        public string LastSquadGuid { get; set; }

        [Setting(false)]
        public bool DisableOpenLastSquad { get; set; }

        [Setting(false)]
        public bool DetailedInfoLogging { get; set; }

        /// <summary>Folder of the session database; empty means the settings folder.</summary>
        [Setting("")]
        public string DatabaseFolder { get; set; }

        /// <summary>Download folder for exports; empty means the user's Downloads folder.</summary>
        [Setting("")]
        public string DownloadFolder { get; set; }

        /// <summary>The storage period, as a FlexStorage.StoragePeriod value.</summary>
        [Setting(0)]
        public int FlexStoragePeriod { get; set; }

        [Setting(false)]
        public bool FlexMigrationEnabled { get; set; }

        /// <summary>The alert definitions as the alert system saved them (JSON).</summary>
        [Setting("")]
        public string AlertSettings { get; set; }

        public CloudServerSettings CloudServerSettings { get => cloudServerSettings; set => cloudServerSettings = value ?? new CloudServerSettings(); }

        public WebServerSettings WebServerSettings { get => webServerSettings; set => webServerSettings = value ?? new WebServerSettings(); }

        public AdHocSettings AdHocSettings { get => adHocSettings; set => adHocSettings = value ?? new AdHocSettings(); }

        public DynamicDnsSettings DynamicDnsSettings { get => dynamicDnsSettings; set => dynamicDnsSettings = value ?? new DynamicDnsSettings(); }

        public EmailSettings EmailSettings { get => emailSettings; set => emailSettings = value ?? new EmailSettings(); }
    }
}
