/*
 * Declares model contracts marked with Remoting.Contract: per-host statistic access, sentinel
 * connection status, settings-change and trial arguments, and a summary with async edit methods
 * and change events. Enums cover quality, repetition and summary change kinds. Properties carry
 * Remoting.Member numbers starting at 1 in declaration order within each interface. Methods,
 * events and some get-only properties such as Deletable carry no number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using CacheEntries;
using Collector;
using Events;
using Events2;
using MagHubClient;
using HostInfo = CacheEntries.HostInfo;

namespace Seldevel.Model {
  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public partial interface IRouteHostStat {
    /// <summary>
    /// An omitted defaultValue is default(T), so the fallback is 0 for numeric T and null for
    /// reference types.
    /// </summary>
    T GetValue<T>(StatColumn<T> columnType, T defaultValue = default(T));
    T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T));
    void SetValue<T>(StatColumn<T> columnType, T value);
    void SetValue(IHostStatDef columnType, object value);
    void ClearStats();
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public partial interface IRouteHostStats {
    void SetStatDefs(HostInfo statDefs);
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface ISentinelConnectionInfo {
    [Remoting.Member(1)]
    MagHubClientConnectionState ConnectionState { get; set; }
    [Remoting.Member(2)]
    int OpenSentinelSessions { get; set; }
    [Remoting.Member(3)]
    string LastConnectionErrorMessage { get; set; }
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface ISettingsChangedEventArgs {
    [Remoting.Member(1)]
    string CollectorID { get; set; }
    [Remoting.Member(2)]
    string ConfigID { get; set; }
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface ISummary : IDisposable {
    event TraceEventHandler TraceHopEventAsync;
    event HostNameChangedHandler HostNameResolvedAsync;
    event TargetHostChangedHandler TargetHostChanged;
    event HostAddedHandler SummaryChangedAsync;
    event CompletionHandler SummaryRenamedAsync;
    event ConfigurationChangedHandler CollectorConfigurationChangedAsync;
    event ErrorRaisedHandler CollectorStatusChangedAsync;
    event TraceIntervalChangedHandler CollectorTraceIntervalChangedAsync;
    [Remoting.Member(1)]
    string ContractID { get; set; }
    [Remoting.Member(2)]
    List<ISummaryItem> Hosts { get; set; }
    [Remoting.Member(3)]
    bool IsAllTargets { get; set; }
    [Remoting.Member(4)]
    string UniqueID { get; set; }
    [Remoting.Member(5)]
    string Name { get; set; }
    [Remoting.Member(6)]
    int DbID { get; set; }
    [Remoting.Member(7)]
    string ConfigurationID { get; set; }
    void SetConfigID(string configID);
    Task SetConfigIDAsync(string configID);
    Task AddHostAsync(string collectorID, int hostID);
    Task RemoveHostAsync(string collectorID, int hostID);
    Task RemoveAllHostsFromSessionAsync(string sessionID);
    Task SetNameAsync(string NewName);
    bool AnyRequireEntireDataAggregation();
  }

  /// <summary>
  /// Repeats ISummary's data properties without its events or methods and adds Deletable. Hosts is
  /// member 6 here but member 2 in ISummary, so each interface numbers its own members.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface ISummaryDetails : INotifyPropertyChanged {
    [Remoting.Member(1)]
    bool IsAllTargets { get; set; }
    [Remoting.Member(2)]
    string UniqueID { get; set; }
    [Remoting.Member(3)]
    string Name { get; set; }
    [Remoting.Member(4)]
    int DbID { get; set; }
    [Remoting.Member(5)]
    string ConfigurationID { get; set; }
    [Remoting.Member(6)]
    List<ISummaryItem> Hosts { get; set; }
    bool Deletable { get; }
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public interface ITrialChangedEventArgs {
    [Remoting.Member(1)]
    bool Expired { get; set; }
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public enum QualityCategoryPS {
    None = 0,
    Good = 1,
    Fair = 2,
    Poor = 3,
    /// <summary>
    /// Offline is 9, leaving 4 to 8 unused, so by numeric value it ranks after Poor.
    /// </summary>
    Offline = 9,
  }

  [Obfuscation(ApplyToMembers = true)]
  public enum RepeatAt {
    /// <summary>
    /// Never is 0, so an unset RepeatAt means no repetition.
    /// </summary>
    Never = 0,
    Once = 1,
    Hourly = 2,
    Daily = 3,
    Weekdays = 4,
    Weekend = 5,
    Weekly = 6,
    Monthly = 7,
    Yearly = 8,
  }

  [Obfuscation(ApplyToMembers = true)]
  [Remoting.Contract(1)]
  public enum SummaryChangeType {
    HostAdded = 0,
    HostRemoved = 1,
    CollectorPaused = 2,
    CollectorStarted = 3,
    HostUpdated = 4,
    HostIPChanged = 5,
    StatusChanged = 6,
    TimeGraphChanged = 7,
    /// <summary>
    /// Added, Removed, Updated and AddressChanged are aliases for values 0, 1, 4 and 5. A switch
    /// cannot list both an alias and its original name, and ToString on such a value may return
    /// either name.
    /// </summary>
    Added = HostAdded,
    Removed = HostRemoved,
    Updated = HostUpdated,
    AddressChanged = HostIPChanged,
  }
}
