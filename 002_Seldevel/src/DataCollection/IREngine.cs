/*
 * Declares the shared contracts that the data collection, caching, event, screen, alert and
 * collector layers program against: delegates, enums and interfaces, with no executable logic or
 * state of their own. Most interfaces carry [Contract(1)] and number their properties with
 * [Member(n)]. The numbers, not declaration order, label each member, and properties left
 * unnumbered sit beside numbered ones on the same contract. The screen request and response
 * contracts pair object-valued properties with string "Serialized" counterparts and declare hook
 * methods marked [BeforeSerialize] and [AfterDeserialize]. ICollector is the widest contract,
 * combining status control, host lookup, statistics and quality queries, and change events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MagHubShared.SessionSyncState;
using Newtonsoft.Json;
using Remoting;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Caching;
using Events;

namespace DataCollection
{
  /// <summary>
  /// A handler receives the modality, type ID and poll interval, then a run of long hop and flow
  /// settings, and completes with an App.Networking.ICollectorOptions. Several neighbouring
  /// parameters are all long, so a call that swaps two of them still compiles, and positional order
  /// is the only guard.
  /// </summary>
  public delegate Task<App.Networking.ICollectorOptions> RemoteRequestHandler(string modality, string neTypeID, TimeSpan pollInterval, string packetSizeMode,
    long fpnIdleInterval, string flowLabel, long flowMaxLabel, long flowExpireTime, long hopLimit, long hopLimitFlows,
    long notSentHopLimit, long hopLimitTTL);

#pragma warning disable CS1591
  /// <summary>
  /// Runs caller-supplied work against a connection of type A, which must implement IDbConnection.
  /// Because A is declared out, a runner for a more derived connection type can be assigned to
  /// IDbConnectionRunner&lt;IDbConnection&gt;. This is legal because A appears only as the argument
  /// of the Action&lt;A&gt; and Func&lt;A, T&gt; parameters. Callers that omit useTransaction pass
  /// false.
  /// </summary>
  public interface IDbConnectionRunner<out A> where A : IDbConnection
  {
    /// <summary>
    /// The delegate is a synchronous Action&lt;A&gt;. An async lambda passed here compiles to async
    /// void, so the returned Task cannot wait on anything the lambda awaits.
    /// </summary>
    Task Execute(Action<A> action, bool useTransaction = false);

    /// <summary>
    /// The result reaches the caller through the Task. If an async lambda is passed, T becomes a
    /// Task itself, so the caller receives Task&lt;Task&lt;X&gt;&gt; and must await twice.
    /// </summary>
    Task<T> Query<T>(Func<A, T> action, bool useTransaction = false);

    /// <summary>
    /// Takes the same synchronous Action&lt;A&gt; as Execute, so the async-lambda rule above
    /// applies here too.
    /// </summary>
    Task ExecuteAsync(Action<A> action, bool useTransaction = false);

    Task<T> QueryAsync<T>(Func<A, T> action, bool useTransaction = false);
  }

  /// <summary>
  /// Members take implicit values in declaration order, Option1 = 0 through Option7 = 6. Inserting
  /// a member shifts every later value for any code that stores the number.
  /// </summary>
  public enum Priority
  {
    Option1,
    Option2,
    Option3,
    Option4,
    Option5,
    Option6,
    Option7
  }

  public interface ITextExtractor
  {
    Task<string> ReadTextAsync(Stream metaData, Sessions.TraceSession reqData);
  }

  public delegate string TextTransform(string productExeName);

  public delegate void VoidCallback();

  public delegate void ExceptionHandler(ExceptionBundle bundle);

  public delegate void MessageHandler(string message);

  public delegate void ActionInvoker(System.Action action);

  /// <summary>
  /// Values run Low = 0, Medium = 1, High = 2, so numeric comparisons follow the declared order;
  /// for example, High &gt; Low is true.
  /// </summary>
  public enum Category
  {
    Low,
    Medium,
    High
  }

  public interface IHtmlRenderer
  {
    LiteHtmlSharp.Container HtmlContainer { get; }

    void Load(string data);

    void Render();

    App.Common.HtmlDocument Document { get; }
  }

  /// <summary>
  /// Several neighbouring parameters share a type, such as name and ipBehindNat (both string) and
  /// config and machineID (both string), so a swapped argument compiles silently. Two sentinel
  /// identifiers travel together, sentinelID as a string and sentinelID2 as a long.
  /// </summary>
  public delegate Task<Collector.CollectorService> CollectorOpenHandler(string sentinelID, IPAddress ip, string name, string ipBehindNat,
    TimeSpan sentinelTimeSpan, string configurationID, long collectMode, Seldevel.Controller.CollectorMode type, string config,
    string machineID, long sentinelID2, bool mode, long skipRemainingHopLimit);
  
  /// <summary>
  /// Completes with the same Collector.CollectorService type as CollectorOpenHandler, but takes
  /// only a security key and an ISessionSyncState.
  /// </summary>
  public delegate Task<Collector.CollectorService> SessionSyncHandler(string securityKey, ISessionSyncState sessionSyncState);

  /// <summary>
  /// Inactive is 0, so default(Status) and an unassigned field both read as Inactive.
  /// </summary>
  public enum Status
  {
    Inactive,
    Active
  }

  /// <summary>
  /// Implicit values run FirstKind = 0 through FifthKind = 4.
  /// </summary>
  public enum StreamKind
  {
    FirstKind,
    SecondKind,
    ThirdKind,
    FourthKind,
    FifthKind
  }
}

namespace Caching
{
  /// <summary>
  /// Apply takes a LicenseSettings and GetSnapshot returns one, so both sides exchange the same
  /// type. Entries exposes the held items as IContentBlob.
  /// </summary>
  public interface IRecordSet
  {
    void Apply(LicenseSettings settings);

    LicenseSettings GetSnapshot();

    void Reset();

    IEnumerable<IContentBlob> Entries { get; }
  }

  /// <summary>
  /// Extends NGraphics.IImage with loading from a stream and an enable switch, so any
  /// IImageDocument can also be used wherever an IImage is expected.
  /// </summary>
  public interface IImageDocument : NGraphics.IImage
  {
    void Load(Stream newImageData);

    void SetEnabled(bool inherit);
  }

  /// <summary>
  /// Because args is params, callers may pass format arguments inline or none at all. With none,
  /// args arrives as an empty array, though an explicit null can still be passed.
  /// </summary>
  public delegate void LogWriter(string message, params object[] args);

  /// <summary>
  /// Mac is an alias, not a new value: Option4 is the fourth member, so both equal 3, and Option5
  /// still follows at 4. A switch cannot have case labels for both names, and Enum.ToString on 3
  /// may return either one.
  /// </summary>
  public enum ChartType
  {
    Option1,
    Option2,
    Option3,
    Option4,
    Option5,
    Option6,
    Option7,
    Mac = Option4
  }

  public delegate void LicenseUpdatedHandler(ILicense newLicense);

  /// <summary>
  /// Payload access goes through methods rather than a property. Whether GetPayload returns a
  /// shared array or a copy is left to each implementation, so callers should not depend on either.
  /// </summary>
  public interface IContentBlob
  {
    string Label { get; }

    byte[] GetPayload();

    void SetPayload(byte[] data);
  }

  public interface IImageLoader
  {
    Task<IImageDocument> LoadImage(Sessions.TraceSession reqData);
  }

  /// <summary>
  /// Callers that omit entitlementLimit pass -1. Optional-parameter defaults are compiled into each
  /// call site, so changing the value here reaches callers only when they are rebuilt.
  /// </summary>
  public interface ILicenseDownloader
  {
    Task<byte[]> Download(string downloadUrl, ILicense optionalInstalledLicense, int entitlementLimit = -1);
  }

  /// <summary>
  /// LicenseUpdatedHandler, LicenseChangedHandler and LicenseRevokedHandler share one signature but
  /// are distinct delegate types. An instance of one cannot be assigned to another without being
  /// wrapped.
  /// </summary>
  public delegate void LicenseChangedHandler(ILicense newLicense);

  public delegate void LicenseRevokedHandler(ILicense newLicense);

  /// <summary>
  /// Has the same signature as DataCollection.ExceptionHandler but is a separate type in another
  /// namespace, so the two do not convert implicitly.
  /// </summary>
  public delegate void ExceptionReportHandler(ExceptionBundle bundle);

  public delegate void StringCallback(string message);

  /// <summary>
  /// Render and RenderWith complete with a string, while Send completes with no result.
  /// </summary>
  public interface ITemplateRenderer
  {
    Task<string> Render(Dictionary<string, string> postArguments);

    Task<string> RenderWith(string apiURI, bool injectApiKey);

    Task Send(string soapMethodName);
  }
}

namespace Events
{
  /// <summary>
  /// Values run Level1 = 0 through Level5 = 4. ICloudConnectMessageArgs.Type carries this enum.
  /// </summary>
  public enum Severity
  {
    Level1,
    Level2,
    Level3,
    Level4,
    Level5
  }

  /// <summary>
  /// These are const, so their text is copied into every assembly that reads them at compile time.
  /// Changing a value without rebuilding those assemblies leaves them comparing against the old
  /// string.
  /// </summary>
  public static class FeatureKeys
  {
    public const string TraceKey = "trace";
    public const string PowerKey = "power";
    public const string MaghubKey = "maghub";
    public const string CloudConnectKey = "cloudconnect";
  }

  /// <summary>
  /// Outcome and Option share member names and values (Choice1 = 0 through Choice3 = 2) but are
  /// distinct types, so moving a value between them needs an explicit cast.
  /// </summary>
  public enum Outcome
  {
    Choice1,
    Choice2,
    Choice3
  }

  public enum Option
  {
    Choice1,
    Choice2,
    Choice3
  }

  /// <summary>
  /// Pairs a string token (member 1) with a raw byte payload (member 2).
  /// </summary>
  [Contract(1)]
  public interface IRemotePayload
  {
    [Member(1)] string Token { get; set; }

    [Member(2)] byte[] Payload { get; set; }
  }

  /// <summary>
  /// Five string values numbered 1 to 5 in declaration order.
  /// </summary>
  [Contract(1)]
  public interface IRemoteRecord
  {
    [Member(1)] string FirstValue { get; set; }

    [Member(2)] string SecondValue { get; set; }

    [Member(3)] string ThirdValue { get; set; }

    [Member(4)] string FourthValue { get; set; }

    [Member(5)] string FifthValue { get; set; }
  }

  public delegate void ErrorHandler(Exception error);

  /// <summary>
  /// Returns Task, so raising an event of this type directly yields only the last subscriber's
  /// Task. Awaiting every handler requires walking GetInvocationList.
  /// </summary>
  public delegate Task TraceHopHandler(ITraceEventArgs args);

  /// <summary>
  /// Same signature and the same single-Task rule as TraceHopHandler, but a separate delegate type.
  /// </summary>
  public delegate Task TraceCompleteHandler(ITraceEventArgs args);

  /// <summary>
  /// Takes an array, so one call delivers a whole batch of quality changes rather than one event
  /// per call.
  /// </summary>
  public delegate Task QualityChangedHandler(IQualityChangedEvent[] events);

  /// <summary>
  /// Backed by byte, so the value occupies one byte, with Hidden = 0 and Visible = 1.
  /// </summary>
  public enum Visibility : byte
  {
    Hidden,
    Visible
  }

  public delegate Task CollectorHandler(CacheEntries.Sample sample, bool flag);

  public delegate void CollectorProxyHandler(Seldevel.Controller.CollectorProxy proxy);

  [Contract(1)]
  public interface IRemoteFlag
  {
    [Member(1)] bool IsEnabled { get; set; }
  }

  public delegate void HostAlertChangedHandler(Seldevel.Controller.IHostHasAlertChangedArgs args);

  public delegate void RouteChangedHandler(IRouteChangeEventArgs args);

  /// <summary>
  /// Unlike TraceHopHandler, this passes the collector ID ahead of the event arguments, so one
  /// handler can serve several collectors.
  /// </summary>
  public delegate Task TraceEventHandler(string collectorID, ITraceEventArgs args);

  /// <summary>
  /// Receives completions as an array, so one invocation covers a batch.
  /// </summary>
  public delegate Task BatchTraceHandler(IBatchTraceCompleteArgs[] args);

  public delegate void NextTraceStartedHandler(INextTraceStartedEventArgs args);
}

namespace Sessions
{
#pragma warning disable CS1591
  /// <summary>
  /// The new LoadImage hides IImageLoader.LoadImage with the same parameter and a narrower return
  /// type. An implementing class must supply both methods, and because they differ only in return
  /// type, at least one must be an explicit interface implementation. Callers holding
  /// IScreenLoader&lt;T&gt; get Task&lt;T&gt;, while those holding IImageLoader get
  /// Task&lt;IImageDocument&gt;.
  /// </summary>
  public interface IScreenLoader<T> : IImageLoader where T : IImageDocument
  {
    new Task<T> LoadImage(TraceSession reqData);
  }
}

namespace MetaUI
{
  [Obfuscation(ApplyToMembers = true)]
  public enum DisplayFormat
  {
    /// <summary>
    /// NotSpecified is 0, so a default or unset value reads as NotSpecified.
    /// </summary>
    NotSpecified,
    Milliseconds,
    DisplayTime
  }

  [Obfuscation(ApplyToMembers = true)]
  public delegate void SettingChangedHandler(MetaSetting setting);

  [Obfuscation(ApplyToMembers = true)]
  public enum MemberInclusion
  {
    /// <summary>
    /// OptIn is 0 and therefore the default value.
    /// </summary>
    OptIn,
    OptOut
  }

  /// <summary>
  /// None is 0, so an unset value reads as None. Byte sits last at 15 although it is the narrowest
  /// integer, so the numeric values do not follow size order and cannot serve as a ranking.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  public enum MetaSettingType
  {
    None,
    String,
    Bool,
    Int16,
    Int32,
    Int64,
    UInt16,
    UInt32,
    UInt64,
    Float,
    Double,
    Decimal,
    DateTime,
    Timespan,
    List,
    Byte
  }

  /// <summary>
  /// GetEnumerator is declared without implementing IEnumerable. foreach still works through the
  /// enumerator pattern, with each item typed object, but LINQ methods need the collection wrapped
  /// or cast first.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  public interface ISettingCollection
  {
    string ElementName { get; }
    void Clear();
    void Insert(object item);
    object CreateElement();
    System.Collections.IEnumerator GetEnumerator();
  }
}

namespace ScreenService
{
  /// <summary>
  /// EditableSettings, WorkingStateData and RequestParams each have a Serialized string
  /// counterpart. Only those strings, Page and ClientPlatform carry Member numbers.
  /// WorkingStateData and RequestParams are get-only ExpandoObjects, so callers change their
  /// contents rather than replace them. ForAlerts carries no Member number.
  /// </summary>
  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IScreenRequest
  {
    [Member(1)]
    string Page { get; set; }

    [Member(2)]
    string SerializedEditableSettings { get; set; }

    MetaUI.MetaSettings EditableSettings { get; set; }

    [Member(3)]
    string SerializedWorkingStateData { get; set; }

    ExpandoObject WorkingStateData { get; }

    [Member(4)]
    string SerializedRequestParams { get; set; }

    ExpandoObject RequestParams { get; }

    [Member(5)]
    string ClientPlatform { get; set; }

    [BeforeSerialize]
    void BeforeSerialize();

    [AfterDeserialize]
    void AfterDeserialize();
    
    bool ForAlerts { get; set; }
  }

  /// <summary>
  /// Member numbers run 1, 2, 4, 5, with 3 unassigned. SerializedTraits has no object-valued
  /// counterpart here, unlike the settings and working-state pairs.
  /// </summary>
  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IScreenResponse
  {
    [Member(1)]
    string HTML { get; set; }

    [Member(2)]
    string SerializedTraits { get; set; }

    [Member(4)]
    string SerializedEditableSettings { get; set; }

    [Member(5)]
    string SerializedWorkingStateData { get; set; }

    MetaUI.MetaSettings EditableSettings { get; set; }

    ExpandoObject WorkingStateData { get; }

    [BeforeSerialize]
    void BeforeSerialize();

    [AfterDeserialize]
    void AfterDeserialize();
  }

  /// <summary>
  /// GetPage and DoAction take the same request type and return the same response type, so one
  /// request shape drives both. Resources are looked up by name, either as bytes or as a string.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  public interface IScreenService
  {
    IScreenResponse GetPage(IScreenRequest request);

    IScreenResponse DoAction(IScreenRequest request);

    byte[] GetBinaryResource(string resourceName);

    string GetStringResource(string resourceName);
  }
}
#pragma warning restore CS1591

namespace Seldevel.Alerts
{
  /// <summary>
  /// Numbered 1 to 10 in declaration order. ConditionState uses the ConditionTriggeredState enum
  /// that follows.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  [Contract(1)]
  public interface IAlertLogEntry
  {
    [Member(1)] int ID { get; set; }

    [Member(2)] int AlertID { get; set; }

    [Member(3)] int AlertActionID { get; set; }

    [Member(4)] string AlertActionType { get; set; }

    [Member(5)] int AlertConditionID { get; set; }

    [Member(6)] string SessionID { get; set; }

    [Member(7)] int HostID { get; set; }

    [Member(8)] DateTime Timestamp { get; set; }

    [Member(9)] ConditionTriggeredState ConditionState { get; set; }

    [Member(10)] string ActionDesc { get; set; }
  }

  /// <summary>
  /// The four values cover each pairing of pass or fail with unchanged or changed. For example,
  /// PassUnchanged = 0 shows as "Passing" and FailChanged = 3 shows as "Started Failing". The
  /// labels come from DisplayAttribute only, so ToString still returns the member name.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  public enum ConditionTriggeredState
  {
    [Display(Name = "Passing")]
    PassUnchanged,

    [Display(Name = "Started Passing")]
    PassChanged,

    [Display(Name = "Failing")]
    FailUnchanged,

    [Display(Name = "Started Failing")]
    FailChanged
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface ISessionAlertConfig
  {
    [Member(1)] int AlertID { get; set; }

    [Member(2)] int HostID { get; set; }
  }

  /// <summary>
  /// Reads such as EmailSettings and GetAlertConfigCount are synchronous, while loading log entries
  /// and saving or adding configuration return Tasks. The two events use handler types from
  /// Events2.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  public interface IAlertSystem
  {
    Settings.Server.EmailSettings EmailSettings { get; }

    ConditionStateTrigger[] ConditionStateTriggers { get; }

    string GetAlertActionName(string alertActionTypeID);

    Task<IEnumerable<AlertLogEntry>> GetAlertLogEntriesAsync();

    IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID);

    Task SaveAlertConfigsAsync(IEnumerable<AlertComponentConfigBundle> configBundles);

    Task AddHostToAlertAsync(int alertID, string sessionID, int hostID);

    Task<string> AddMaskToAlertAsync(int alertID, int maskID, string mask);

    int GetAlertConfigCount();
    
    event Events2.AlertActionFiredHandler ClientAlertActionFiredAsync;
    event Events2.AlertActionTestedHandler ClientAlertActionTestedAsync;

    Task RefreshRunningAlertsAsync(int[] alertIds);
  }

  [Obfuscation(ApplyToMembers = true)]
  [Contract(1)]
  public interface IClientAlertActionEventArgs
  {
    [Member(1)] int AlertID { get; set; }
    [Member(2)] string AlertName { get; set; }
    [Member(3)] int HostID { get; set; }
    [Member(4)] string SessionID { get; set; }
    [Member(5)] int AlertActionID { get; set; }
    [Member(6)] string AlertActionType { get; set; }
    [Member(7)] string SerializedAlertAction { get; set; }
    [Member(8)] bool ConditionStatePassed { get; set; }
    [Member(9)] bool ConditionStateChanged { get; set; }
    /// <summary>
    /// Newtonsoft cannot construct the interface type Model.ITraceEventArgs by itself. The
    /// attribute therefore routes this property through TraceEventConverter, with
    /// Collector.TraceEventArgs as the converter's type argument.
    /// </summary>
    [Member(10), JsonConverter(typeof(DataCollection.TraceEventConverter<Collector.TraceEventArgs>))] Model.ITraceEventArgs TraceEventArgs { get; set; }
    [Member(11)] string HistoryData { get; set; }
    [Member(12)] string AgentName { get; set; }
    [Member(13)] string ConditionConfig { get; set; }
    [Member(14)] string LatestQuality { get; set; }
    [Member(15)] string QualityDefinition { get; set; }
    [Member(16)] float QualityScore { get; set; }
    [Member(17)] int QualityDefinitionId { get; set; }
  }
}

namespace Seldevel.Common
{
  /// <summary>
  /// Start and End have independent setters, so this contract by itself does not keep Start at or
  /// before End.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  [Contract(1)]
  public interface IDateTimeRange
  {
    [Member(1)]
    DateTime Start { get; set; }

    [Member(2)]
    DateTime End { get; set; }
  }

  /// <summary>
  /// Values run NotSpecified = 0, Windows = 1 through Linux = 5.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  public enum ProductOS
  {
    NotSpecified,
    Windows,
    Mac,
    iOS,
    Android,
    Linux
  }
}

namespace Seldevel.Controller
{
  [Obfuscation(ApplyToMembers = true)]
  public enum AdvancedCargo
  {
    Default,
    String,
    File
  }

  /// <summary>
  /// Values run Initialized = 0 through Closed = 3. ICollectorStatusEventArgs pairs one of these
  /// with the resulting CollectorStatus.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  [Contract(1)]
  public enum CollectorAction
  {
    Initialized,
    Started,
    Paused,
    Closed
  }

  /// <summary>
  /// Backed by byte, with Local = 0 through Scheduled = 6. CollectorOpenHandler receives it as its
  /// type parameter.
  /// </summary>
  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public enum CollectorMode : byte
  {
    Local,
    Magneto,
    Sentinel,
    HQ1,
    HQ2,
    Manual,
    Scheduled
  }

  /// <summary>
  /// Created is an alias of Uninitialized, so both are 0. Later values count on from there: Closed
  /// = 1, Running = 2, Paused = 3, AdminPaused = 4. A switch cannot label both Created and
  /// Uninitialized.
  /// </summary>
  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public enum CollectorStatus
  {
    Uninitialized,
    Created = Uninitialized,
    Closed,
    Running,
    Paused,
    AdminPaused
  }

  /// <summary>
  /// Member numbers run 1, 3, 7, 8, 5, 6, 9, 10 in declaration order, with 2 and 4 unassigned, so a
  /// new member needs a number distinct from these. TargetHost has no number. Many values come in
  /// both a blocking and a Task-returning form, for example GetStatus and GetStatusAsync.
  /// </summary>
  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface ICollector
  {
    Model.IHost TargetHost { get; }

    [Member(1)]
    string CollectorID { get; set; }

    [Member(3)]
    string SessionID { get; set; }

    [Member(7)]
    string SentinelID { get; set; }

    [Member(8)]
    long HubSentinelID { get; set; }

    [Member(5)]
    string OriginalTarget { get; set; }

    [Member(6)]
    DateTime FirstStartedAt { get; set; }

    [Member(9)]
    bool IsTracingFullRoute { get; set; }

    [Member(10)]
    bool RequiresResetToStart { get; set; }

    bool RequiresEntireDataAggregation();

    Task<SessionPersistenceMode> GetPersistenceModeAsync();

    SessionPersistenceMode GetPersistenceMode();

    Task SetPersistenceModeAsync(SessionPersistenceMode newMode);

    event Action<string> UINotice;

    event Events2.HostChangedHandler PersistenceModeChanged;

    Task SetDynamicDnsModeAsync(DynamicDnsMode newMode);

    event Events2.DynamicDnsModeHandler DynamicDnsModeChanged;

    event Events2.CommentsChangedHandler CommentsChangedAsync;

    event Events2.HostNameChangedHandler HostNameChangedAsync;

    event Events2.ConfigurationChangedHandler ConfigurationChangedAsync;

    event Events.TraceHopHandler TraceHopEventAsync;

    event Events.TraceCompleteHandler TraceCompleteEventAsync;

    /// <summary>
    /// Takes the focus range as long values, while the other range queries here take DateTime, so
    /// callers convert before calling.
    /// </summary>
    Task<string> GetCsvStringAsync(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd);

    bool IsTracingToFullRoute();

    event Events2.TraceIntervalChangedHandler TraceIntervalChangedAsync;

    event Events2.StatusChangedHandler StatusChangedAsync;

    bool HostHasAlert(int hostID);

    void SetHostHasAlert(int hostID, bool hasAlert);

    event HostAlertChangedHandler HostHasAlertChanged;

    CollectorStatus GetStatus();

    Task<CollectorStatus> GetStatusAsync();

    string GetSentinelName();

    Task<string> GetSentinelNameAsync();

    Task<CollectorStatus> CloseAsync(bool allCollectorsClosing);

    Task<CollectorStatus> StartAsync();

    Task<CollectorStatus> PauseAsync();

    Task ProcessSampleSetAggregationAsync(Seldevel.Model.ProgressInfo progressInfo = null);

    Task<IList<Model.IComment>> GetCommentsAsync();

    Task<Model.IComment> UpdateCommentAsync(Model.IComment comment, Model.CommentAction action);

    event Events2.AlertHandler FinalHopOnlyChangedAsync;

    event Events2.TargetHostChangedHandler TargetHostChanged;

    event Events2.CustomColumnChangedHandler CustomColumnChanged;

    Model.IHost GetTargetHost();

    Model.IHost GetHost(int hostID);

    int FindHostByIP(IPAddress ip);

    string GetOriginalTargetWithAlias();

    Model.IHost[] GetHosts(int[] hostIDs);

    int[] GetHostIDs();

    Task<IList<Model.IHost>> GetRouteHostsAtTime(DateTime time);

    string GetConfigurationName();

    Task<string> GetConfigurationNameAsync();

    Task SetConfigurationAsync(string configID);

    Task AdjustRouteAsync(bool showFullRoute, Collector.CommentRecord comment = null);

    string GetConfigurationID();

    Task<string> GetConfigurationIDAsync();

    Task SetTraceIntervalAsync(TimeSpan interval);

    Task<TimeSpan> GetTraceIntervalAsync();

    TimeSpan GetTraceInterval();

    Common.IDateTimeRange GetDataTemporals();

    Task<Common.IDateTimeRange> GetDataTemporalsAsync();
    
    bool IsUsingCustomColumnValues();

    /// <summary>
    /// The default CancellationToken is CancellationToken.None, which never cancels, so callers
    /// that omit it cannot stop the load early.
    /// </summary>
    Task EnsureSampleRangeLoadedAsync(DateTime startTime, DateTime endTime, int extraSamplesBefore,
      int maxSamplesToLoad, CancellationToken cancellationToken = default(CancellationToken));

    bool HasBeenPersisted();

    Task<IRouteHostStats> GetTraceStatsByHostIDsAsync(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs,
      CancellationToken cancellationToken = default(CancellationToken));

    Task<IRouteHostStats> GetTraceStatsAsync(DateTime startDatime, DateTime endDatime, int[] StatDefIDs,
      CancellationToken cancellationToken = default(CancellationToken));

    Task PersistEntitiesAsync(string progressLoaderID);

    /// <summary>
    /// allowLowResolution is false unless passed. GetDataPointBucketsAtSizeAsync has no such flag.
    /// </summary>
    Task<Model.IDataPointBuckets> GetDataPointBucketsAsync(int hostID, DateTime startTime, DateTime endTime,
      long ticksPerPoint, bool includeJitter, bool allowLowResolution = false,
      CancellationToken cancellationToken = default(CancellationToken));

    Task<Model.IDataPointBuckets> GetDataPointBucketsAtSizeAsync(int hostID, DateTime startTime, DateTime endTime,
      long ticksPerPoint, bool includeJitter, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Unlike the statistics and bucket queries, the quality finders require a cancellation token
    /// with no default.
    /// </summary>
    Task<IList<IQualityEventPS>> FindBelowQualityEventsAsync(int hostId, DateTime startTime, DateTime endTime,
      Model.IQualityDefPS qualityPS, float belowThreshold, CancellationToken cancelToken);

    Task<IQualityEventPS> FindBestQualityEventAsync(int hostId, DateTime startTime, DateTime endTime,
      Model.IQualityDefPS qualityPS, CancellationToken cancelToken);

    /// <summary>
    /// Takes a bestQualityScore in addition to the range and definition, unlike
    /// FindBestQualityEventAsync.
    /// </summary>
    Task<IQualityEventPS> FindWorstQualityEventAsync(int hostId, DateTime startTime, DateTime endTime,
      Model.IQualityDefPS qualityPS, float bestQualityScore, CancellationToken cancelToken);

    Task<IList<IQualityTransitionPS>> FindQualityTransitionsAsync(int hostId, DateTime startTime, DateTime endTime,
      Model.IQualityDefPS qualityPS, CancellationToken cancelToken);

    Task<Model.IComment> GetCommentAsync(DateTime date, double maxDiffMinutes);

    IHostEvents GetHostEvents(int hostID);

    Task ReResolveDnsNameAsync(int hostID);

    Task RenameHostAsync(int hostID, string newName);

    Task SetCustomValueAsync(int hostID, string key, string val);

    string GetCustomValue(int hostID, string key);

    Task<string> GetTextHistoryDataAsync(DateTime start, DateTime end, int[] previousRouteHosts, CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Takes the same arguments as GetTextHistoryDataAsync and differs only in its method name and
    /// output.
    /// </summary>
    Task<string> GetHtmlHistoryDataAsync(DateTime start, DateTime end, int[] previousRouteHosts, CancellationToken cancellationToken = default(CancellationToken));
  }

  /// <summary>
  /// Off is 0 and therefore the default value.
  /// </summary>
  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public enum DynamicDnsMode
  {
    Off,
    Auto
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface ICollectorSessionData
  {
    [Member(1)] string CollectorID { get; set; }

    [Member(2)] string SessionID { get; set; }
  }

  /// <summary>
  /// Pairs the action taken with the resulting status, plus a flag for a first start.
  /// </summary>
  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface ICollectorStatusEventArgs
  {
    [Member(1)] string CollectorID { get; set; }

    [Member(2)] CollectorAction Action { get; set; }

    [Member(3)] CollectorStatus NewStatus { get; set; }

    [Member(4)] bool FirstTimeStarted { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface ICommentChangeArgs
  {
    [Member(1)] Model.IComment Comment { get; set; }

    [Member(2)] Model.CommentAction Action { get; set; }

    [Member(3)] string CollectorID { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IConfigurationChangedArgs
  {
    [Member(1)] string CollectorID { get; set; }

    [Member(2)] string ConfigurationID { get; set; }

    [Member(3)] string ConfigurationName { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IFinalHopOnlyChangedArgs
  {
    [Member(1)] string CollectorID { get; set; }

    [Member(2)] bool FinalHopOnly { get; set; }
  }

  /// <summary>
  /// The two IDs are numbered, but the events carry no Member number.
  /// </summary>
  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IHostEvents
  {
    [Member(1)] string ContractID { get; set; }

    [Member(2)] int HostID { get; set; }

    event Events.TraceHopHandler TraceHopAsync;

    event Events2.HostNameChangedHandler HostNameChangedAsync;
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IHostHasAlertChangedArgs
  {
    [Member(1)] int HostID { get; set; }

    [Member(2)] bool HasAlert { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IMagnetoConnectionChangedArgs
  {
    [Member(1)] bool Connected { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IMagnetoClientConnectionChangedArgs
  {
    [Member(1)] int State { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IMaghubBetaMessageReceivedArgs
  {
    [Member(1)] string Message { get; set; }

    [Member(2)] bool Disable { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IAggregationProcessState
  {
    [Member(1)] bool Started { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface ICloudConnectMessageArgs
  {
    [Member(1)] string Message { get; set; }

    [Member(2)] Events.Severity Type { get; set; }

    /// <summary>
    /// Type reuses Events.Severity, and Args carries extra strings alongside Message.
    /// </summary>
    [Member(3)] string[] Args { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface ICloudConnectStatusBarArgs
  {
    [Member(1)] int SessionLimit { get; set; }

    [Member(2)] int RunningSessions { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface ICloudConnectConfigChangedArgs
  {
    [Member(1)] bool MagnetoEnabled { get; set; }

    [Member(2)] bool SentinelEnabled { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface ICloudConnectStatusChangedArgs
  {
    [Member(1)] bool Enabled { get; set; }
  }

  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IAgentEnablementChangedArgs
  {
    [Member(1)] bool Enabled { get; set; }
  }

  /// <summary>
  /// Fifteen members numbered 1 to 15 in declaration order. DisplayString is get-only and
  /// unnumbered.
  /// </summary>
  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface IClientSentinelInfo
  {
    [Member(1)]
    long ID { get; set; }

    [Member(2)]
    string UniqueID { get; set; }

    [Member(3)]
    string MachineID { get; set; }

    [Member(4)]
    string Name { get; set; }

    [Member(5)]
    bool IsOnline { get; set; }

    [Member(6)]
    int OpenSessions { get; set; }

    [Member(7)]
    int TotalSessions { get; set; }

    [Member(8)]
    string SecurityKey { get; set; }

    [Member(9)]
    bool Configured { get; set; }

    [Member(10)]
    DateTime LastMessageDateTime { get; set; }

    [Member(11)]
    int Platform { get; set; }

    [Member(12)]
    string Version { get; set; }

    [Member(13)]
    string TargetVersion { get; set; }

    [Member(14)]
    bool ServiceRunning { get; set; }

    [Member(15)]
    string MachineName { get; set; }

    string DisplayString { get; }
  }

  /// <summary>
  /// Three string members numbered 1 to 3. MachineID also appears on IClientSentinelInfo.
  /// </summary>
  [Contract(1)]
  [Obfuscation(ApplyToMembers = true)]
  public interface ICloudConnectAgentConfig
  {
    [Member(1)]
    string MachineID { get; set; }
    
    [Member(2)]
    string AgentName { get; set; }

    [Member(3)]
    string ConfigLinkID { get; set; }
  }
}
