/*
 * Declares the settings contracts: change-notification delegates, a named configuration with
 * shared latency thresholds, a string-based meta record, and a storage interface that reads and
 * writes client and server settings, configurations and hub client settings. Every storage member
 * is synchronous except UseMagHubConfigUrlAsync, which returns Task<bool>.
 */
using System.Reflection;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Licensing;

namespace Seldevel.Settings {
  [Obfuscation(ApplyToMembers = true)]
  public delegate void DisplaySettingsChangedHandler(DisplaySettings settings);

  [Obfuscation(ApplyToMembers = true)]
  public delegate void GeneralSettingsChangedHandler(GeneralSettings genSettings);

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface IBaseConfiguration {
    [Remoting.Member(1)]
    string Name { get; set; }
    [Remoting.Member(2)]
    string ID { get; set; }
    [Remoting.Member(3)]
    ISharedSettings Shared { get; set; }
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface IMetaStuff {
    /// <summary>
    /// All three members are plain strings, so any structure inside them is left to the code that
    /// reads them.
    /// </summary>
    [Remoting.Member(1)]
    string Traits { get; set; }
    [Remoting.Member(2)]
    string Settings { get; set; }
    [Remoting.Member(3)]
    string Template { get; set; }
  }

  [Obfuscation(ApplyToMembers = true)]
  public interface ISettingStorage {
    ClientSettings GetClientSettings();
    void SaveClientSettings(ClientSettings settings);
    LayoutInfo GetClientLayout(LicenseStatusMode mode);
    void SaveServerSettings(ServerSettings settings);
    ServerSettings GetServerSettings();
    IMetaStuff GetServerMetaStuff(string metaUIType);
    IMetaStuff GetMetaStuff(string resource);
    ServerConfiguration GetServerConfiguration(string ID);
    ServerConfiguration CreateServerConfiguration();
    IBaseConfiguration[] GetServerConfigurations();
    string GetAlertSettings();
    MagHubClientSettings GetMagHubClientSettings();
    Task<bool> UseMagHubConfigUrlAsync(string configUrl);
    /// <summary>
    /// Unlike SaveClientSettings and SaveServerSettings, which return void, this save returns a
    /// MagHubClientSettings value.
    /// </summary>
    MagHubClientSettings SaveMagHubClientSettings(MagHubClientSettings settings);
    string ClearMaghubClientSettings();
    string GetDownloadFolder();
    ClientConfiguration GetClientConfiguration(string configID);
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface ISharedSettings {
    [Remoting.Member(1)]
    string Description { get; set; }
    /// <summary>
    /// Warn and critical latency levels are separate ints, and nothing here requires warn to be
    /// below critical.
    /// </summary>
    [Remoting.Member(2)]
    int LatencyLevelWarn { get; set; }
    [Remoting.Member(3)]
    int LatencyLevelCritical { get; set; }
  }

  /// <summary>
  /// throwIfNotFound is true when a caller omits it.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  public delegate string ReadResourceFileDelegate(string path, bool throwIfNotFound = true);
}
