using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using CacheEntries;
using Events;
using Events2;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.PacketGenerator;
using MagHubClient;
using ExportOptions = CacheEntries.ExportOptions;
namespace Seldevel.Controller;

[Obfuscation(ApplyToMembers = true)]
public interface IPingServer : IPingServerSettings, IDisposable
{
    #region Delegates

    event StatusChangedHandler CollectionStatusEventAsync;

    event SettingsChangedEventHandler SettingsChangedEventAsync;

    event SessionPersistenceUpdatedHandler SessionPersistenceUpdated;

    event SquadListUpdatedHandler SquadListUpdated;

    event SquadStartedRunningHandler SquadStartedRunning;

    event SummaryListUpdatedHandler SummaryListUpdated;

    event QualityChangedHandler QualityChangedBatchEventAsync;

    event BatchTraceHandler BatchTraceCompleteAsync;

    event AggregationCallback AggregationProcessStateChanged;

    #region CloudConnect events
    event MagnetoClientChangedHandler MagnetoClientChanged;

    event ConnectionChangedCallback MagnetoConnectionChanged;

    event SentinelConnectionChangedHandler SentinelConnectionChanged;

    event MagnetoSentinelOnlineStatusChangedHandler MagnetoSentinelOnlineStatusChanged;

    event SentinelOfflineNotificationHandler SentinelOfflineNotification;

    event MagnetoClientConnectionChangedHandler MagnetoClientConnectionChanged;

    event SentinelClientConnectionChangedHandler SentinelClientConnectionChanged;

    event SentinelLndDeviceDataReceivedHandler SentinelLndDeviceDataReceived;

    event MagHubMessageNeedsDisplayedHandler MagHubMessageNeedsDisplayed;

    event CloudConnectEnabledHandler CloudConnectEnabled;

    event AgentEnablementChangedHandler AgentEnablementChanged;

    event SessionRefusedEventHandler SessionRefusedEvent;

    event VersionUpdateEventHandler VersionUpdateEvent;

    event CloudConnectConfigChangedEventHandler CloudConnectConfigChangedEvent;

    event ClientDeactivationHandler CloudConnectDeactivatedAsync;

    event SendSupportTicketEventHandler SendSupportTicketEvent;

    event SidekickCommandCompletedEventHandler SidekickCommandCompletedEvent;

    event CloudConnectAccountUpdatedHandler CloudConnectAccountUpdated;

    #endregion

    event AlertActionFiredHandler ClientAlertActionFiredAsync;

    event AlertActionTestedHandler ClientAlertActionTestedAsync;

    #endregion Delegates

    #region Server general

    IProgressInfo GetAggregationProcessInfo();

    void ThrowTextException();

    bool IsPersistenceInitialized();

    Task<string> GetNewAgentConfigLink();

    #endregion Server general

    Task<ICloudConnectSessionInfo[]> GetCloudConnectSessionInfosAsync();

    Task<ISentinelConnectionInfo> GetSentinelConnectionInfo();

    Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo();

    Task<Boolean> IsMagnetoEnabledAsync();
    Boolean IsMagnetoEnabled();

    Task<Boolean> IsSentinelEnabledAsync();

    Task<Boolean> StartLndOnSentinel(long sentinelID, string requestGuid, Boolean useArp, Boolean useSsdp,
        Boolean useSubnetping, Boolean useZeroconf);

    Task<Boolean> StopLndOnSentinel(long sentinelID, string requestGuid);

    Task UseMagHubConfigUrlAsync(string url, Boolean overrideMessaging = false);

    #region Collector CRUD

    /// <summary>
    /// Load a previously persisted collector from the database, returning its <see cref="ICollector.CollectorID"/>, if it
    /// is not already loaded.
    /// </summary>
    /// <param name="sessionID"></param>
    /// <returns>The collector ID of the collector restored from the database, or the collector ID if it has
    /// already been loaded from the database.</returns>
    Task<string> LoadSessionAsync(string sessionID);

    Task<string> CreateNewTraceAsync(
        string targetDescription,
        IPAddress targetIP,
        string targetHostname,
        string configID,
        TimeSpan traceInterval,
        string newSessionID,
        Boolean autoStart);


    Task<string> CreateNewTraceOnSentinel(string uniqueId,
        string targetDescription,
        string configID,
        TimeSpan traceInterval,
        long sentinelID,
        string sentinelUniqueId,
        Boolean waitForFirstTrace,
        String targetCloudConnectAccountId = "",
        long DbID = default);

    string GetCustomDataFolder();

    Task<ICollector> GetCollectorByIDAsync(string collectorID);

    /// <summary>
    /// Returns the collector ID for a given DIADB session ID (that is, from the Sessions table).
    /// </summary>
    /// <param name="sessionID"></param>
    Task<string> GetCollectorIDBySessionIDAsync(string sessionID);

    Task<TraceStats[]> GetTraceStatsByWebRequestsAsync(IPingserverWebStatRequest[] requests,
        Int32[] StatDefIDs);

    #endregion Collector CRUD

    Boolean ContainsCollectorKey(string collectorID);

    Boolean HasAnyCollectors();
    int CollectorCount();

    Task<String[]> GetDatabaseIntegrityAsync();

    /// <summary>
    /// Close the collector identified by the string, if the collector is loaded. 
    /// </summary>
    /// <param name="collectorID">Possibly an empty string or null, which is ignored.</param>
    Task CloseCollectorAsync(string collectorID);

    int RunningCollectorCount();
    string[] GetRunningCollectorsIDs();
    Task PauseAllRunningCollectorsAsync();

    ICollectorSessionData[] GetCollectorSessionData();

    #region PP2 file support

    IProgressInfo CreateProgressInfo();

    Task<string> LoadPP2Async(
        Byte[] fileBytes,
        string loaderID,
        Int32 numOfSamples,
        Boolean importToDB,
        string newCollectorID,
        string targetDescription,
        Boolean bWorkspace = false,
        long SessionDBID = default,
        CancellationToken cancelToken = default);

    Task<string> LoadPPSampleAsync(byte[] fileBytes, string loaderID, CancellationToken cancelToken = default);

    /// <summary>
    /// Supports export of a slice of data from a collector. The output is a complete PP2 with only one collection.
    /// </summary>
    Task<Byte[]> SavePP2Async(string collectorID, DateTime startTime, DateTime endTime, int maxSampleCount,
        LicenseStatusMode licenseMode, CancellationToken cancellationToken = default);

    Task SaveCsvAsync(string collectorID,
        Stream csvDataStream,
        Boolean wideFormat = false,
        string dateFormat = "u",
        ExportOptions focusRange = null,
        CancellationToken cancellationToken = default);

    #region Session management (Controller level)

    /// <summary>
    /// This causes all sessions that are not "persistent", for example from loaded files or unloaded files, to be
    /// removed from the server controller.
    /// </summary>
    Task CloseAdHocsSessionsAsync();

    #endregion

    #endregion PP2 file support

    #region DIADB core

    /// <summary>
    /// Delete a session out of the DB.
    /// </summary>
    /// <param name="sessionID"></param>
    Task<string> DeleteSessionAsync(string sessionID);

    Task<ISessionSnapshot[]> GetAllStoredSessionsAsync();

    /// <summary>Retrieves the sample count for one session, without requiring
    /// the entire session be loaded.</summary>
    /// <param name="sessionID"></param>
    /// <param name="cancelToken"></param>
    Task<long> GetSampleCountForSessionAsync(string sessionID, CancellationToken cancelToken);

    Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions();

    #endregion DIADB core

    #region DIADBUtils: Squad

    Task<ISquad[]> GetAllStoredSquadsAsync();

    ISquad GetRunningSquad();

    Boolean IsRunningSquadUsingCustomHostValues();

    Task<ISquad> GetRunningSquadAsync();

    #region AdHoc session cleanup

    /// <summary>
    /// Call this method to increment all of the ad hoc session's file opens.
    /// </summary>
    /// <param name="deleteThreshold"></param>
    /// <param name="blocking"></param>
    Task IncrementAdHocLoadCyclesAsync(Int32 deleteThreshold,
        Boolean blocking = true);

    #endregion AdHoc session cleanup

    /// <param name="description"></param>
    /// <returns>The new squad.</returns>
    Task<ISquad> StartNewSquad(string description);

    /// <summary>
    /// Set the currently open squad to a new description.
    /// </summary>
    /// <param name="description"></param>
    Task RenameSquadAsync(string description);

    /// <summary>
    /// Renames a squad that's not currently open and connected.
    /// </summary>
    /// <param name="squadGuid">Unlike in other methods, the GUID is required here.</param>
    /// <param name="description"></param>
    Task RenameOtherSquadAsync(string squadGuid, string description);

    /// <param name="squadGuid">Unlike in other methods, the GUID is required here.</param>
    Task<OpenSquadResult> OpenSquadAsync(string squadGuid);

    Task DeleteSquadAsync(string squadGuid);

    #endregion DIADBUtils: Squad

    #region DIADBUtils: Sentinel

    /// <summary>
    /// Returns a list of agents (sentinels in code) that are configured to be able to connect to this instance.
    /// </summary>
    Task<IEnumerable<ClientSentinelInfo>> GetSentinels();

    Task<Int32> GetSentinelCount();

    Task<ClientSentinelInfo> CreateSentinel(String sentinelName);

    Task DeleteSentinel(
        string sentinelUniqueID,
        Boolean shouldUninstall = false);

    Task ForceReconnect(string sentinelUniqueID);

    Task UpdateSentinelName(string sentinelUniqueID, string newName);

    Task<SentinelInfoWithSessionCounts> GetSentinelInfo(Int64 hubSentinelID);

    #endregion

    #region DIADBUtils: Settings and Config

    Boolean GetDisplayCloudConnectPage();

    Task UpdateAgentFromConfig(CloudConnectAgentConfig config);

    Task<string> EnableMagnetoFromLicense(String magnetoName);

    Task<string> GetSentinelConfigLink(string sentinelUniqueId);

    Task<string> GetSentinelConfigLinkID(string sentinelUniqueID);

    Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail);

    Task<string> TestMagnetoConfiguration(string configUrl);

    Task<string> TestSentinelConfiguration();

    Task<string> GetAutoSentinelConfigLink();

    CloudConnectAgentConfig GetAgentConfigSettings();

    Task ClearCloudConnectConfigAsync();

    Task<string> SendSentinelAutoConfigLink(string destinationEmail);

    #endregion DIADBUtils: Settings and Config

    Task CloseCollectorsAsync();

    Task CloseDownSquadAsync();

    /// <param name="configID">null or empty to get the default</param>
    IBaseConfiguration GetConfiguration(string configID);

    string GetDefaultConfigID();

    TimeSpan GetDefaultTraceInterval();

    /// <summary>
    /// Returns the pseudo-column definitions ("stat defs") for the currently open squad.
    /// To get the definitions for a persisted closed squad, use <see cref="GetAllStoredSquadsAsync"/>.
    /// </summary>
    IHostStatDef[] GetAllHostStatDefs();

    #region Summary management (Controller level)

    Task<ISummary> GetAllTargetsSummaryAsync();

    Task<ISummary> CreateNewSummaryAsync(string description);

    Task<ISummary> CreateNewSummaryAutoNamedAsync();

    List<ISummaryDetails> GetAllSummaryDetails();

    ISummary FindSummaryByUniqueID(string summaryUniqueID);

    /// <summary>Locates a loaded summary.</summary>
    Task<ISummary> FindSummaryByUniqueIDAsync(string summaryUniqueID);

    Task AddHostToSummaryAsync(string summaryUniqueID, string collectorID, int hostID);

    Task DeleteSummaryAsync(string summaryUniqueID);

    Task DeleteAllSummariesAsync();

    /// <summary>
    /// Renames a summary.
    /// </summary>
    /// <param name="summaryName"></param>
    /// <param name="summaryUniqueID"></param>
    Task RenameSummaryAsync(string summaryName, string summaryUniqueID);

    #endregion Summary management (Controller level)

    Task<Boolean> HasStoredSessionsAsync();

    string GetServerVersion();

    #region Support ticket

    ExceptionBundle CreateSupportTicketExceptionBundle(Exception ex = null);
    void StartFlexMigration(Boolean bEnabled);

    Task<byte[]> GetMasterDataFileCopyAsync();

    Int64? GetLegacySessionFileSize();

    Boolean SendSentinelSupportTicketMessage(long sentinelID);

    Task<ISessionSnapshot> GetStoredSessionSnapshotAsync(string sessionID);

    void SendSupportTicket(string name, string email, string problemStatement, string webClientLog);

    #endregion Support ticket

    Task InitSentinelCollectorsAsync();

    List<IPacketGenInfo> PacketGenerators();
    /// <summary>
    /// Return a list of the available network interfaces on the machine hosting the controller.
    /// </summary>
    List<INetworkInterfaceData> NetworkInterfaces();

    /// <param name="collectorId">From a PP2 or PPDB file</param>
    /// <param name="hostId">From a PP2 or PPDB file</param>
    /// <returns>All loaded summaries that contain the collector ID and host ID.</returns>
    Task<string[]> GetSummaryIdsForCollector(string collectorId, Int32 hostId);

    void ReceiveServerConfiguration(string serverConfigJson);
    Task<ICollector> GetCollectorBySessionIDAsync(string sessionId);

    /// <summary>Stop all active traffic generators on this host.</summary>
    void StopRemoteGenerators();

    Task LoadSessionsForAdoption(IEnumerable<string> sessionIDs);
}
