using Newtonsoft.Json;
using Seldevel.PacketGenerator;

namespace Seldevel.Settings
{
    /// <summary>Configurations that arrive from outside (a sentinel's hub, a client) and are kept in the server settings.</summary>
    public static class SettingStorageReceivedConfigurations
    {
        /// <summary>Keeps (adds or replaces) the configuration a sentinel's hub sent for a session, under its ID.</summary>
        public static ServerConfiguration UpdateSentinelConfiguration(this SettingStorage storage, string configurationId, string configurationJson, GenericPacketType genericPacketType)
        {
            var configuration = string.IsNullOrEmpty(configurationJson)
                ? new ServerConfiguration()
                : JsonConvert.DeserializeObject<ServerConfiguration>(configurationJson) ?? new ServerConfiguration();
            configuration.ID = configurationId;
            return Keep(storage, configuration);
        }

        /// <summary>Keeps (adds or replaces) a configuration received as JSON from a client.</summary>
        public static ServerConfiguration ReceiveServerConfig(this SettingStorage storage, string configurationJson)
        {
            var configuration = JsonConvert.DeserializeObject<ServerConfiguration>(configurationJson);
            if (configuration == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(configuration.ID))
            {
                configuration.ID = System.Guid.NewGuid().ToString();
            }
            return Keep(storage, configuration);
        }

        private static ServerConfiguration Keep(SettingStorage storage, ServerConfiguration configuration)
        {
            var settings = storage.GetServerSettings();
            var index = settings.Configurations.FindIndex(c => c.ID == configuration.ID);
            if (index >= 0)
            {
                settings.Configurations[index] = configuration;
            }
            else
            {
                settings.Configurations.Add(configuration);
            }
            storage.SaveServerSettings(settings);
            return configuration;
        }
    }
}
