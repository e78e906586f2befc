using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.Licensing;

namespace Seldevel.Settings
{
    /// <summary>
    /// Keeps the client, server and hub-client settings as JSON files in one folder. They are read
    /// once, when the storage is created; a missing or unreadable file gives the defaults (an
    /// unreadable one is set aside with a ".damaged" suffix). The Get methods hand out the loaded
    /// objects, and the Save methods write them back.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SettingStorage : ISettingStorage
    {
        /// <summary>Environment variable that moves the default settings folder (used by tests).</summary>
        public const string FolderVariable = "SELDEVEL_SETTINGS_DIR";

        public const string ClientFileName = "ClientSettings.json";
        public const string ServerFileName = "ServerSettings.json";
        public const string MagHubClientFileName = "MagHubClientSettings.json";

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        private readonly object gate = new object();
        private readonly string folder;
        private readonly ReadResourceFileDelegate readResource;
        private ClientSettings clientSettings;
        private ServerSettings serverSettings;
        private MagHubClientSettings magHubClientSettings;

        public SettingStorage(string settingsPath, ReadResourceFileDelegate readResource)
        {
            this.folder = string.IsNullOrEmpty(settingsPath) ? DefaultFolder : settingsPath;
            this.readResource = readResource;
            clientSettings = Load<ClientSettings>(ClientFileName);
            serverSettings = Load<ServerSettings>(ServerFileName);
            magHubClientSettings = Load<MagHubClientSettings>(MagHubClientFileName);
        }

        /// <summary>
        /// The folder the application keeps its data in: $SELDEVEL_SETTINGS_DIR if set, otherwise
        /// "Seldevel" under the user's application-data folder.
        /// </summary>
        public static string DefaultFolder
        {
            get
            {
                var overridden = Environment.GetEnvironmentVariable(FolderVariable);
                if (!string.IsNullOrEmpty(overridden))
                {
                    return overridden;
                }
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Seldevel");
            }
        }

        public string Folder => folder;

        public ClientSettings GetClientSettings()
        {
            lock (gate)
            {
                return clientSettings;
            }
        }

        public void SaveClientSettings(ClientSettings settings)
        {
            lock (gate)
            {
                clientSettings = settings ?? new ClientSettings();
                Write(ClientFileName, clientSettings);
            }
        }

        public ServerSettings GetServerSettings()
        {
            lock (gate)
            {
                return serverSettings;
            }
        }

        public void SaveServerSettings(ServerSettings settings)
        {
            lock (gate)
            {
                serverSettings = settings ?? new ServerSettings();
                Write(ServerFileName, serverSettings);
            }
        }

        public LayoutInfo GetClientLayout(LicenseStatusMode mode)
        {
            lock (gate)
            {
                var layout = clientSettings.Layouts.FirstOrDefault(l => l.Mode == mode);
                if (layout == null)
                {
                    layout = new LayoutInfo { Mode = mode };
                    clientSettings.Layouts.Add(layout);
                }
                return layout;
            }
        }

        public IMetaStuff GetServerMetaStuff(string metaUIType)
        {
            var meta = (MetaStuff)GetMetaStuff(metaUIType);
            meta.Settings = new MetaUI.MetaSettings(GetServerSettings()).Serialize(false);
            return meta;
        }

        /// <summary>
        /// The editor resources of one settings type: "&lt;resource&gt;.traits.json" and
        /// "&lt;resource&gt;.template.html"; a missing file reads as null. Settings is left for the
        /// caller to fill.
        /// </summary>
        public IMetaStuff GetMetaStuff(string resource)
        {
            return new MetaStuff
            {
                Traits = ReadResource(resource + ".traits.json"),
                Template = ReadResource(resource + ".template.html")
            };
        }

        /// <summary>
        /// The configuration with this ID; a null or unknown ID gives the default one. When there
        /// is none yet, one is created and saved.
        /// </summary>
        public ServerConfiguration GetServerConfiguration(string ID)
        {
            lock (gate)
            {
                var configurations = serverSettings.Configurations;
                var found = ID == null ? null : configurations.FirstOrDefault(c => c.ID == ID);
                if (found == null && !string.IsNullOrEmpty(serverSettings.DefaultConfigurationID))
                {
                    found = configurations.FirstOrDefault(c => c.ID == serverSettings.DefaultConfigurationID);
                }
                return found ?? configurations.FirstOrDefault() ?? CreateServerConfiguration();
            }
        }

        public ServerConfiguration CreateServerConfiguration()
        {
            lock (gate)
            {
                var configuration = new ServerConfiguration { ID = Guid.NewGuid().ToString() };
                serverSettings.Configurations.Add(configuration);
                Write(ServerFileName, serverSettings);
                return configuration;
            }
        }

        public IBaseConfiguration[] GetServerConfigurations()
        {
            lock (gate)
            {
                if (serverSettings.Configurations.Count == 0)
                {
                    CreateServerConfiguration();
                }
                return serverSettings.Configurations.Cast<IBaseConfiguration>().ToArray();
            }
        }

        /// <summary>
        /// The client side of a configuration; one is made from the engine configuration's shared
        /// settings (and kept) the first time an ID is asked for.
        /// </summary>
        public ClientConfiguration GetClientConfiguration(string configID)
        {
            lock (gate)
            {
                var found = clientSettings.Configurations.FirstOrDefault(c => c.ID == configID);
                if (found != null)
                {
                    return found;
                }
                var server = GetServerConfiguration(configID);
                found = new ClientConfiguration(server.SharedSettings) { ID = server.ID, Name = server.Name };
                clientSettings.Configurations.Add(found);
                return found;
            }
        }

        public string GetAlertSettings()
        {
            return GetServerSettings().AlertSettings;
        }

        public MagHubClientSettings GetMagHubClientSettings()
        {
            lock (gate)
            {
                return magHubClientSettings;
            }
        }

        public MagHubClientSettings SaveMagHubClientSettings(MagHubClientSettings settings)
        {
            lock (gate)
            {
                magHubClientSettings = settings ?? new MagHubClientSettings();
                Write(MagHubClientFileName, magHubClientSettings);
                return magHubClientSettings;
            }
        }

        /// <summary>
        /// Forgets the hub-client settings (the file is deleted) and returns what they held, as JSON.
        /// </summary>
        public string ClearMaghubClientSettings()
        {
            lock (gate)
            {
                var previous = JsonConvert.SerializeObject(magHubClientSettings, JsonSettings);
                magHubClientSettings = new MagHubClientSettings();
                var path = Path.Combine(folder, MagHubClientFileName);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return previous;
            }
        }

        /// <summary>
        /// Links this engine to the hub as a sentinel through configUrl and saves it. False when
        /// the URL is empty or already the one in use.
        /// </summary>
        public Task<bool> UseMagHubConfigUrlAsync(string configUrl)
        {
            if (string.IsNullOrWhiteSpace(configUrl))
            {
                return Task.FromResult(false);
            }
            lock (gate)
            {
                var cloud = serverSettings.CloudServerSettings;
                if (cloud.IsSentinelClient && cloud.SentinelConfigProtocolUrl == configUrl)
                {
                    return Task.FromResult(false);
                }
                cloud.IsSentinelClient = true;
                cloud.SentinelConfigProtocolUrl = configUrl;
                Write(ServerFileName, serverSettings);
                return Task.FromResult(true);
            }
        }

        public string GetDownloadFolder()
        {
            var configured = GetServerSettings().DownloadFolder;
            if (!string.IsNullOrEmpty(configured))
            {
                return configured;
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        public string[] GetCustomColumnNames()
        {
            return GetClientSettings().General.CustomColumnNames.ToArray();
        }

        public string GetApplicationVersion()
        {
            var assembly = Assembly.GetEntryAssembly() ?? typeof(SettingStorage).Assembly;
            return assembly.GetName().Version?.ToString() ?? string.Empty;
        }

        private string ReadResource(string path)
        {
            return readResource?.Invoke(path, false);
        }

        private T Load<T>(string fileName) where T : new()
        {
            var path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
            {
                return new T();
            }
            try
            {
                var loaded = JsonConvert.DeserializeObject<T>(File.ReadAllText(path), JsonSettings);
                if (loaded != null)
                {
                    return loaded;
                }
            }
            catch (Exception ex) when (ex is JsonException || ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is InvalidCastException || ex is FormatException)
            {
            }
            SetAside(path);
            return new T();
        }

        private static void SetAside(string path)
        {
            try
            {
                File.Move(path, path + ".damaged", true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }
        }

        private void Write(string fileName, object settings)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, fileName);
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(settings, JsonSettings));
            File.Move(temp, path, true);
        }
    }
}
