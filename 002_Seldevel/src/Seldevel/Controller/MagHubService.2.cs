/*
 * Relays traffic from the hub's sentinel and magneto clients to the rest of the application
 * through a set of events, and sends activation, link and connection-test requests over those
 * clients. Event accessors keep their delegates in backing fields updated by a lock-free
 * compare-and-swap loop, so subscriptions from several threads are not lost. The constructor
 * stores the injected storage and delegates and builds the sentinel client from the server
 * settings without starting it, while the magneto client is created later and lazily by
 * SetupMagnetoClient. Incoming sentinel messages enter SentinelClient_MessageReceivedAsync, which
 * dispatches by type to handlers that raise events, update the database or close the client.
 */
using A;
using App.Strings;
using CacheEntries;
using Collector;
using DataCollection;
using Events2;
using MagHubClient;
using MagHubShared;
using MagHubShared.Data_Transfer_Objects;
using MagHubShared.Helpers;
using MagHubShared.Messaging.Messages;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.SessionSyncState;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.ExceptionManagement;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace Seldevel.Controller
{
    public partial class MagHubService : IDisposable
    {
        /// <summary>
        /// Like every event below, this one stores its subscribers through AddEventHandler and
        /// RemoveEventHandler rather than a plain field, so concurrent subscribe and unsubscribe
        /// calls are retried until each one is applied.
        /// </summary>
        public event Action<BetaEndedMessage> BetaHasEnded
        {
            add { AddEventHandler(ref betaEndedHandler, value); }
            remove { RemoveEventHandler(ref betaEndedHandler, value); }
        }

        public event Action CloudConnectAccountUpdated
        {
            add { AddEventHandler(ref notificationHandler, value); }
            remove { RemoveEventHandler(ref notificationHandler, value); }
        }

        /// <summary>
        /// Raised by NotificationAboutOfflineSentinelMessageHandler, which copies the hub message's
        /// fields into a SentinelOfflineNotificationArgs.
        /// </summary>
        public event SentinelOfflineNotificationHandler NotificationAboutOfflineSentinelMessage
        {
            add { AddEventHandler(ref clientStateChanged, value); }
            remove { RemoveEventHandler(ref clientStateChanged, value); }
        }

        public event ClientDeactivationHandler DeactivateClientMessageAsync
        {
            add { AddEventHandler(ref deactivateClientHandler, value); }
            remove { RemoveEventHandler(ref deactivateClientHandler, value); }
        }

        public Func<Exception, ExceptionBundle> CreateBundleFromException { get => createBundleFromExceptionFunc; set => createBundleFromExceptionFunc = value; }

        public event MagnetoSentinelOnlineStatusChangedHandler MagnetoSentinelOnlineStatusChanged
        {
            add { AddEventHandler(ref magnetoSentinelOnlineStatusChanged, value); }
            remove { RemoveEventHandler(ref magnetoSentinelOnlineStatusChanged, value); }
        }

        public event Action<LndRequestMessage> LndRequest
        {
            add { AddEventHandler(ref lndRequestHandler, value); }
            remove { RemoveEventHandler(ref lndRequestHandler, value); }
        }

        public event Action<LndStopMessage> LndStop
        {
            add { AddEventHandler(ref lndStopHandler, value); }
            remove { RemoveEventHandler(ref lndStopHandler, value); }
        }

        public event Action<AdminSessionAppropriationMessage> AdminSessionAppropriation
        {
            add { AddEventHandler(ref adminSessionAppropriationHandler, value); }
            remove { RemoveEventHandler(ref adminSessionAppropriationHandler, value); }
        }

        public event Action<LndDataMessage> LndDataFromSentinel
        {
            add { AddEventHandler(ref lndDataFromSentinelHandler, value); }
            remove { RemoveEventHandler(ref lndDataFromSentinelHandler, value); }
        }

        /// <summary>
        /// GetNewAgentConfigLink awaits this delegate with the config URL from a successful
        /// response, so it must be set before that method can succeed.
        /// </summary>
        public Func<string, Task> UseMagHubConfigUrlRequest { get => requestAsync; set => requestAsync = value; }

        public SentinelClient SentinelClient
        {
            get
            {
                return _sentinelClient;
            }
        }

        public MagnetoClient MagnetoClient
        {
            get
            {
                return _magnetoClient;
            }
        }

        /// <summary>
        /// Read-only here; the delegate can only be supplied through the constructor.
        /// </summary>
        public Func<string, CancellationToken, Task<CerebroSessionSyncRequest[]>> RegisteredSessionSyncStatesGetter { get => _getRegisteredSessionSyncStates; }

        public event Func<string, Task> LoadUptoDateEntitiesForSessionAsync
        {
            add { AddEventHandler(ref loadUptoDateEntitiesHandler, value); }
            remove { RemoveEventHandler(ref loadUptoDateEntitiesHandler, value); }
        }

        public event Func<Task> RestartAgentHandler
        {
            add { AddEventHandler(ref reconnectAsync, value); }
            remove { RemoveEventHandler(ref reconnectAsync, value); }
        }

        /// <summary>
        /// Reads the field, builds the combined list, and writes it only if the field still holds
        /// the snapshot; when another thread changed it first, CompareExchange returns that newer
        /// value, which becomes the next snapshot and the combine is redone. The casts through
        /// object are what let a generic T convert to and from Delegate, so a non-delegate T fails
        /// with InvalidCastException.
        /// </summary>
        private static void AddEventHandler<T>(ref T handlerField, T value) where T : class
        {
            var stored = handlerField;
            T current;
            do
            {
                current = stored;
                var combined = (T)(object)Delegate.Combine((Delegate)(object)current, (Delegate)(object)value);
                stored = Interlocked.CompareExchange(ref handlerField, combined, current);
            } while (!ReferenceEquals(stored, current));
        }

        /// <summary>
        /// Same retry loop as AddEventHandler; Delegate.Remove returns the list unchanged when the
        /// handler is not present and null when the last handler is removed, which is why raisers
        /// use ?.Invoke.
        /// </summary>
        private static void RemoveEventHandler<T>(ref T handlerField, T value) where T : class
        {
            var stored = handlerField;
            T current;
            do
            {
                current = stored;
                var remaining = (T)(object)Delegate.Remove((Delegate)(object)current, (Delegate)(object)value);
                stored = Interlocked.CompareExchange(ref handlerField, remaining, current);
            } while (!ReferenceEquals(stored, current));
        }

        private readonly Dictionary<long, PendingSession> sessionsPendingRebuild = new Dictionary<long, PendingSession>();

        /// <summary>
        /// Keyed by the session ID string that acknowledgement messages carry; a sentinel
        /// connection shutting down clears SendNewData on every entry.
        /// </summary>
        private ConcurrentDictionary<string, SentinelCollectorDataAndSubscriptions> _sentinelCollectors = new ConcurrentDictionary<string, SentinelCollectorDataAndSubscriptions>();
        long LastBatchNotifyDone = -1;
        ConcurrentDictionary<string, CollectorBatch> collectorBatchData = new ConcurrentDictionary<string, CollectorBatch>();
        CancellationTokenSource debounceCancel = new CancellationTokenSource();
        HashSet<string> SessionThrewException = new HashSet<string>();

        /// <summary>
        /// Fields are assigned before UpdateMagHubClients because SetupSentinelClient reads
        /// _settingStorage and ClientDetailsGetter. No connections are started here, and the
        /// magneto client stays null until SetupMagnetoClient runs.
        /// </summary>
        public MagHubService
        (
            DnsResolver dnsResolver,
            List<PacketGenInfo> packetGenInfos,
            SettingStorage settingStorage,
            SettingStorage sentinelSettingStorage,
            CollectorOpenHandler createNewTraceDelegateAsync,
            Func<string, CancellationToken, Task<CerebroSessionSyncRequest[]>> getRegisteredSessionSyncStates,
            Func<MagHubShared.Data_Transfer_Objects.IClientInfo> clientDetailsGetter,
            SidekickTargetLookupDelegate sidekickTargetLookupDelegate,
            RemoteRequestHandler sessionRecoveryDelegateAsync,
            SessionSyncHandler initializeSentinelCollectorDelegate
        )
        {
            _dnsResolver = dnsResolver;
            _packetGenInfos = packetGenInfos;
            _sentinelSettingStorage = sentinelSettingStorage;
            _settingStorage = settingStorage;
            _createNewTraceDelegateAsync = createNewTraceDelegateAsync;

            _sidekickTargetLookupDelegate = sidekickTargetLookupDelegate;
            _sessionRecoveryDelegateAsync = sessionRecoveryDelegateAsync;
            _getRegisteredSessionSyncStates = getRegisteredSessionSyncStates;
            _initializeSentinelCollectorDelegate = initializeSentinelCollectorDelegate;
            ClientDetailsGetter = clientDetailsGetter;
            // Saves are throttled to a 300 ms window; a save failure is passed to contextException
            // as read when it fails, so a handler attached after construction still receives it.
            _magHubSettingSaveThrottler = new SettingSaveThrottler(TimeSpan.FromMilliseconds(300), (ex) =>
            {
                contextException?.Invoke(ex);
            });
            UpdateMagHubClients(false);
            _httpClient = HttpClientFactory.A(StringTable.Gt());
        }

        /// <summary>
        /// Returns null for a blank or unparseable URL, a failed request or a null response;
        /// otherwise it hands the returned ConfigUrl to requestAsync and returns an empty string.
        /// Exceptions from requestAsync are not caught and reach the caller.
        /// </summary>
        public async Task<string> GetNewAgentConfigLink(string linkUsedOnDifferentMachine)
        {
            var url = linkUsedOnDifferentMachine;
            if (string.IsNullOrWhiteSpace(url))
            {
                LogHandler.LogProgramMessage("No config URL provided to GetNewAgentConfigLink");
                return null;
            }

            MagHubConfigUrl magHubConfig;
            if (false == MagHubConfigUrl.TryParse(url, out magHubConfig))
            {
                LogHandler.LogProgramMessage($"TryParse() failed to parse ConfigUrl {url}");
                return null;
            }

            // A separate client is built from the caller's URL so the request goes to that hub
            // rather than through _magnetoClient; it shares _httpClient and no connection
            // maintainer is started for it.
            var tempMagnetoClient = new MagnetoClient(
                magHubConfig,
                RegistrationIdentifier.Get(),
                StaticInformation.FrameworkVersion.ToString(),
                Platform.Windows,
                ClientDetailsGetter,
                _httpClient,
                default(TimeSpan?));
            var request = new CerebroTempAccountCreationRequestMessage();
            CerebroAccountCreationResponseMessage resp = null;
            try
            {
                var task = tempMagnetoClient.SendRequest<CerebroTempAccountCreationRequestMessage, CerebroAccountCreationResponseMessage>(request);
                resp = await task;
            }
            catch (Exception ex)
            {
                LogHandler.LogException(ex);
                return null;
            }

            if (resp == null)
            {
                LogHandler.LogProgramMessage($"null resp when requesting temporary account for sentinel");
                return null;
            }

            await requestAsync(resp.ConfigUrl);
            var autoSentinelLinkResp = "";
            return autoSentinelLinkResp;
        }

        /// <summary>
        /// Needs _magnetoClient to exist from SetupMagnetoClient. Every path in the loop body
        /// returns, so one request is sent per call, and a failing SendRequest propagates to the
        /// caller.
        /// </summary>
        public async Task<bool> EnableMagnetoFromLicense(string licenseKey, string magnetoName, string machineID)
        {
            var request = new MagnetoActivationTokenRequestMessage();
            request.LicenseKey = licenseKey;
            request.MagnetoName = magnetoName;
            request.MachineID = machineID;
            request.clientMode = MagHubConfigMode.IntegratedBoth;

            while (true)
            {
                var resp = await _magnetoClient.SendRequest<MagnetoActivationTokenRequestMessage, MagnetoActivationTokenResonseMessage>(request);

                if (resp.Successful)
                {
                    // Both values must be non-blank for success, although only the token is passed
                    // on to ActivateMagnetoClient.
                    if (String.IsNullOrWhiteSpace(resp.ActivationToken) || String.IsNullOrWhiteSpace(resp.MagHubConfigUrl))
                    {
                        LogHandler.LogProgramMessage("Null or empty token or mag way url");
                        return false;
                    }

                    return ActivateMagnetoClient(resp.ActivationToken, licenseKey, machineID, MagHubConfigMode.IntegratedBoth);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Same flow as EnableMagnetoFromLicense, with the activation ID sent in the LicenseKey
        /// field and a single request without a loop.
        /// </summary>
        public async Task<bool> ActivateMagneto(string activationID, string magnetoName, string machineID)
        {
            var request = new MagnetoActivationTokenRequestMessage();
            request.LicenseKey = activationID;
            request.MagnetoName = magnetoName;
            request.MachineID = machineID;
            request.clientMode = MagHubConfigMode.IntegratedBoth;

            var resp = await _magnetoClient.SendRequest<MagnetoActivationTokenRequestMessage, MagnetoActivationTokenResonseMessage>(request);

            if (resp.Successful)
            {
                if (String.IsNullOrWhiteSpace(resp.ActivationToken) || String.IsNullOrWhiteSpace(resp.MagHubConfigUrl))
                {
                    LogHandler.LogProgramMessage("Null or empty token or mag way url while activating Magneto");
                    return false;
                }

                return ActivateMagnetoClient(resp.ActivationToken, activationID, machineID, MagHubConfigMode.IntegratedBoth);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Asks only for a link (GetLinkOnly) aimed at the config's client mode while identifying
        /// itself as a sentinel. HandleContextException is subscribed to the client for the
        /// duration of the request and removed once a response arrives.
        /// </summary>
        public async Task<string> GetAutoSentinelLinkFromConfig(CloudConnectAgentConfig config)
        {
            var requestLink = new CerebroAgentRegistrationRequestMessage();
            requestLink.GetLinkOnly = true;
            requestLink.LicenseKey = config.LicenseKey;
            requestLink.MachineID = config.MachineID;
            requestLink.Platform = Platform.Windows;
            requestLink.RegistrationIdentifier = RegistrationIdentifier.Get();
            requestLink.GetLinkForTargetClientMode = config.ClientMode;
            requestLink.clientMode = MagHubConfigMode.CerebroSentinel;

            _magnetoClient.ContextException += HandleContextException;
            CerebroAgentRegistrationResponseMessage registrationResponseLink = null;
           
            // Each failed attempt is reported through HandleContextException and retried at once
            // with no delay, so the method only returns after a non-null response.
            while (registrationResponseLink == null)
            {
                try
                {
                    registrationResponseLink = await _magnetoClient.SendRequest<CerebroAgentRegistrationRequestMessage, CerebroAgentRegistrationResponseMessage>(requestLink);
                }
                catch (Exception ex)
                {
                    HandleContextException(ex);
                }
            }

            _magnetoClient.ContextException -= HandleContextException;

            if (registrationResponseLink == null)
            {
                LogHandler.LogProgramMessage("Failed to get sentinel link from activation token (null response)");
                return null;
            }

            return registrationResponseLink.ConfigUrl;
        }

        /// <summary>
        /// Returns null when the lookup completes and an error message string otherwise. The
        /// TryParse result is not checked directly; a failed parse leaves magHubConfig null, which
        /// the check below catches.
        /// </summary>
        public async Task<string> TestClientConnectionConfiguration(string configUrl, string machineID, MagHubConfigMode clientMode)
        {
            if (String.IsNullOrWhiteSpace(configUrl))
            {
                return "Null Config URL provided while testing client connection";
            }

            MagHubConfigUrl magHubConfig;
            try
            {
                MagHubConfigUrl.TryParse(configUrl, out magHubConfig);
                if (machineID == null)
                {
                    return "Error testing client connection, null machine id";
                }
                if (magHubConfig == null)
                {
                    return "Null MagHub Config";
                }
                string matchTarget;

                // sentinel and integrated modes match on the magneto name, otherwise match on the server host name
                if (clientMode == MagHubConfigMode.CerebroSentinel || clientMode == MagHubConfigMode.IntegratedBoth || clientMode == MagHubConfigMode.IntegratedClient)
                {
                    matchTarget = MagHubShared.Helpers.IDs.GetMagnetoNameFromMachineID(machineID);
                }
                else
                {
                    matchTarget = magHubConfig.Host;
                }

                // For example, in IntegratedClient mode the lookup must find a certificate
                // matching the magneto name derived from machineID, trying at most 10 connections.
                var route = await Networking.LookupDestinationWithCertificateMatchAsync(_dnsResolver, magHubConfigUrl: magHubConfig, matchTarget: matchTarget, maxConnectAttempts: 10);
            }
            catch (Exception ex)
            {
                // Closes both clients after a 200 ms delay without blocking the returned message;
                // the continuation runs only when that background task faults and reports its
                // AggregateException.
                Task.Run(async () =>
                {
                    await Task.Delay(200);
                    CloseClients();
                }).ContinueWith(o =>
                {
                    contextException?.Invoke(o.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);

                return ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Both clients are closed on a thread-pool thread and null ones are skipped. The fields
        /// keep pointing at the closed clients, so SetupSentinelClient will not rebuild the
        /// sentinel client unless its config URL has changed.
        /// </summary>
        public void CloseClients()
        {
            BackgroundTasks.A(Task.Run(() =>
            {
                _magnetoClient?.Close();
                _sentinelClient?.Close();
            }), contextException);
        }

        /// <summary>
        /// Only the sentinel client is touched; the magneto client is set up separately through
        /// SetupMagnetoClient.
        /// </summary>
        public void UpdateMagHubClients(bool startConnections)
        {
            SetupSentinelClient(startConnections);
        }

        private void HandleContextException(Exception ex)
        {
            HandleContextException(ex, false);
        }

        /// <summary>
        /// Silent exceptions go only to logSilentException; the rest go to contextException. Either
        /// delegate may be null, and then the exception is dropped.
        /// </summary>
        private void HandleContextException(Exception ex, bool silent)
        {
            if (silent)
            {
                logSilentException?.Invoke(ex);
                return;
            }

            contextException?.Invoke(ex);
        }

        public bool IsRunningAsCerebroPingServer { get => isDisposed; private set => isDisposed = value; }

        public Func<long, CollectorService> GetCollectorByHubSessionId { get => collectorByHubSessionIdGetter; set => collectorByHubSessionIdGetter = value; }

        /// <summary>
        /// Only MagHubMessage instances are handled; any other message is ignored. The contents are
        /// processed on a thread-pool thread and awaited, so the client's handler finishes only
        /// after processing does.
        /// </summary>
        private async Task MagHubMessageHandlerAsync(object sender, MagHubMessageHandlerEventArgs args)
        {
            if (args.Message is MagHubMessage magHubMessage)
            {
                await Task.Run(() =>
                {
                    try
                    {
                        magHubMessage.HandleMessageContents();
                    }
                    catch (OperationCanceledException) { throw; } //magneto client will already be closed
                    catch (Exception ex)
                    {
                        var messageType = magHubMessage.GetType().ToString();
                        // Wrapping with the message's runtime type keeps the inner exception while
                        // showing which message kind failed.
                        HandleContextException(new Exception($"ContextException encountered when handling MagHubMessage of type  {messageType}", ex));
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing once a magneto client exists, so a later call with a different URL or
        /// thread count keeps the first client. Handlers are attached before
        /// StartConnectionMaintainer so no early exceptions or messages arrive unobserved; with
        /// startConnections false the caller must start connections later.
        /// </summary>
        public async Task SetupMagnetoClient(bool startConnections, MagHubConfigUrl magHubConfigUrl, int? maghubMessageServicerThreadCount = null)
        {
            if (_magnetoClient == null)
            {
                // When no thread count is given, the value comes from the stored cloud server
                // settings.
                if (maghubMessageServicerThreadCount == null)
                {
                    var cerebroServerSettings = _settingStorage.GetServerSettings();
                    maghubMessageServicerThreadCount = cerebroServerSettings.CloudServerSettings.MaghubMessageServicerThreadCount;
                }

                _magnetoClient = new MagnetoClient(magHubConfigUrl, RegistrationIdentifier.Get(), _settingStorage.GetApplicationVersion(), Platform.Windows, ClientDetailsGetter, _httpClient, default(TimeSpan?), maghubMessageServicerThreadCount);
                _magnetoClient.ContextException += HandleContextException;
                _magnetoClient.AsyncMessageReceivedHandler += MagHubMessageHandlerAsync;
                if (startConnections)
                {
                    _magnetoClient.StartConnectionMaintainer();
                }
            }
        }

        /// <summary>
        /// Refreshes each non-archived client's session sync states before sending the list to the
        /// hub. The send is not awaited, so its outcome does not affect this method's task.
        /// </summary>
        private async Task UpdateSentinelInfosCache()
        {
            var sentinelInfos = await DatabaseAccess.GetNonArchivedClientsAsync();
            if (sentinelInfos == null) return;
            foreach (var info in sentinelInfos)
            {
                info.UpdateSentinelSessionSyncStates();

            }

            var update = new ClientInfosUpdateMessage()
            {
                ClientInfos = sentinelInfos
            };
            _sentinelClient.SendRequestAsync(update);
        }

        private void ProcessLndDataFromSentinel(LndDataMessage data)
        {
            lndDataFromSentinelHandler?.Invoke(data);
        }

        private void NotificationAboutOfflineSentinelMessageHandler(MagHubShared.Messaging.Messages.HubMessages.NotificationAboutOfflineSentinelMessage msg)
        {
            clientStateChanged?.Invoke(new SentinelOfflineNotificationArgs() { IsConfigured = msg.IsConfigured, SentinelID = msg.SentinelID, SessionID = msg.SessionID, Message = msg.Message });
        }

        private void ProcessSentinelOnlineStatusChangedMessage(ClientOnlineStatusChangeMessage msg)
        {
            magnetoSentinelOnlineStatusChanged?.Invoke(new MagnetoSentinelOnlineStatusChangedArgs() { SentinelUniqueID = msg.ClientUniqueID, IsOnline = msg.IsOnline });
        }

        #region client setup
        /// <summary>
        /// Applies the settings in order: not a sentinel closes and drops any client; a sentinel
        /// without a parseable URL closes the client and throws, which the catch reports; a client
        /// built for another URL is closed; then a missing client is created and wired. For
        /// example, when the URL setting changes from one hub to another, the third check closes
        /// the old client and the fourth builds its replacement.
        /// </summary>
        private void SetupSentinelClient(bool startConnections)
        {
            try
            {
                var cloudServerSettings = _settingStorage.GetServerSettings().CloudServerSettings;

                // parse config url
                MagHubConfigUrl sentinelConfigUrl;
                MagHubConfigUrl.TryParse(cloudServerSettings.SentinelConfigProtocolUrl, out sentinelConfigUrl);

                if (cloudServerSettings.IsSentinelClient == false)
                {
                    _sentinelClient?.Close();
                    _sentinelClient = null;
                }

                if (sentinelConfigUrl == null && cloudServerSettings.IsSentinelClient == true)
                {

                    if (_sentinelClient != null)
                    {
                        _sentinelClient.Close();
                        _sentinelClient = null;
                    }

                    throw new Exception("Null sentinel config url");
                }

                if (cloudServerSettings.IsSentinelClient == true && _sentinelClient != null && _sentinelClient.MagHubConfigUrl != sentinelConfigUrl)
                {
                    _sentinelClient.Close();
                    _sentinelClient = null;
                }

                if (cloudServerSettings.IsSentinelClient == true && _sentinelClient == null)
                {
                    // Unlike the magneto client, this client gets its own HttpClient from
                    // HttpClientFactory instead of the shared _httpClient.
                    _sentinelClient = new SentinelClient(sentinelConfigUrl, AppVersion.A().C(), AppVersion.a().c(), ClientDetailsGetter.Invoke().Platform, ClientDetailsGetter, HttpClientFactory.A(StringTable.Gu()), default(TimeSpan?));
                    _sentinelClient.ContextException += HandleContextException;
                    _sentinelClient.SyncStatesUpdatedAsync += SentinelClient_SyncStatesUpdatedAsync;

                    // On every established connection the current client list is sent again.
                    // Task.Run is not awaited, so the handler returns at once and the database
                    // read and send happen in the background.
                    _sentinelClient.ConnectionEstablishedAsync += async () =>
                    {
                        // send client info update
                        Task.Run(async () =>
                        {
                            var updateMessage = new ClientInfosUpdateMessage();
                            updateMessage.ClientInfos = await DatabaseAccess.GetNonArchivedClientsAsync();

                            foreach (var info in updateMessage.ClientInfos)
                            {
                                info.UpdateSentinelSessionSyncStates();
                            }

                            _sentinelClient.SendRequestAsync(updateMessage);
                        });
                    };
                    // The rejection handler receives whichever client the field holds when the
                    // rejection fires.
                    _sentinelClient.ConnectionRejected += (r) =>
                    {
                        connectionRejectedHandler?.Invoke(r, _sentinelClient);
                    };
                    _sentinelClient.SentinelSessionClosedAsync += OnSentinelSessionClosedAsync;
                    _sentinelClient.MessageReceivedAsync += SentinelClient_MessageReceivedAsync;

                    _sentinelClient.ConnectionStateChanged += SentinelClientConnectionStateChanged;
                    // Without startConnections the client is fully wired but stays idle until its
                    // maintainer is started elsewhere.
                    if (startConnections)
                        _sentinelClient.StartConnectionMaintainer();
                }
            }
            catch (Exception ex)
            {
                HandleContextException(ex);
            }
        }

        /// <summary>
        /// On ShutDown or ShuttingDown every collector stops sending new data; the state is then
        /// raised to listeners as its integer value.
        /// </summary>
        private void SentinelClientConnectionStateChanged(MagHubClientConnectionState e)
        {
            if (e == MagHubClientConnectionState.ShutDown || e == MagHubClientConnectionState.ShuttingDown)
            {
                foreach (var item in _sentinelCollectors)
                {
                    item.Value.SendNewData = false;
                }
            }
            if (sentinelClientConnectionChanged != null)
            {
                sentinelClientConnectionChanged(new SentinelClientConnectionChangedArgs()
                {
                    State = (int)e
                });
            }
        }

        /// <summary>
        /// Returns false only for CloseMessage; every other case, including ignored log messages,
        /// unknown types and handler failures, returns true after any error is reported through
        /// HandleContextException.
        /// </summary>
        async Task<bool> SentinelClient_MessageReceivedAsync(object msg)
        {
            try
            {
                switch (msg)
                {
                    case CloseMessage closeMessage:
                        return false;
                    case LogMessage logMessage:
                        break;

                    case SentinelDeletedMessage syncRequestMessage:
                        HandleSentinelClientDeletedMessage(syncRequestMessage);
                        break;

                    case SessionDataReceivedAckMessage dataReceivedAckMessage:
                        await HandleSentinelDataAckMessage(dataReceivedAckMessage);
                        break;

                    case ClientOnlineStatusChangeMessage onlineStatusChangeMessage:
                        ProcessSentinelOnlineStatusChangedMessage(onlineStatusChangeMessage);
                        break;

                    case RestartAgentProcessRequest restartAgentProcessRequest:
                        await HandleRestartAgentProcessRequest(restartAgentProcessRequest);
                        break;

                    case LndDataMessage lndData:
                        ProcessLndDataFromSentinel(lndData);
                        break;

                    case MagHubShared.Messaging.Messages.HubMessages.NotificationAboutOfflineSentinelMessage offlineSentinelInfo:
                        NotificationAboutOfflineSentinelMessageHandler(offlineSentinelInfo);
                        break;

                    case BetaEndedMessage betaEnded:
                        betaEndedHandler?.Invoke(betaEnded);
                        break;
                    default:
                        // Unknown message types are reported by their runtime type name rather
                        // than thrown, so one unexpected message does not end processing.
                        HandleContextException(new Exception("Unhandled message type '" + msg.GetType().ToString() + "' received by cerebro sentinel client"));
                        break;
                }
            }
            catch (Exception ex)
            {
                HandleContextException(ex);
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Serializes the exception as an ExceptionBundle and falls back to a pair holding the
        /// message twice if that fails. Output longer than 40000 characters is replaced, so for
        /// example a 50,000-character bundle becomes a pair of the message and a fixed note.
        /// </summary>
        string serializeError(Exception ex)
        {
            string json;
            try
            {
                json = new ExceptionBundle(ex).ToJson(Formatting.None);
            }
            catch
            {
                json = JsonConvert.SerializeObject(new MessagePair<string, string>(ex.Message, ex.Message));
            }

            if (json.Length > 40000)
                json = JsonConvert.SerializeObject(new MessagePair<string, string>(ex.Message, "crazy serialized error length > 40000 - ignore"));

            return json;
        }

        /// <summary>
        /// Acknowledgements for sessions not in _sentinelCollectors are ignored. For a known
        /// session, a log-array ack records the collector's acked and sending log positions in the
        /// database; any other type throws, and SentinelClient_MessageReceivedAsync catches and
        /// reports it.
        /// </summary>
        async Task HandleSentinelDataAckMessage(SessionDataReceivedAckMessage msg)
        {
            if (_sentinelCollectors.TryGetValue(msg.SessionID, out var sentinelCollectorDataAndSubscriptions))
            {
                switch (msg.MsgType)
                {
                    case "TraceLogDataMessage_JsonArray":
                        var progress = await DatabaseAccess.UpdateSentinelLogPositionAsync(msg.SessionID, sentinelCollectorDataAndSubscriptions.AckedLogPosition, sentinelCollectorDataAndSubscriptions.SendingLogPosition);
                        break;

                    default:
                        throw new Exception("unhandled sentinel data ACK type");
                }
            }
        }

        /// <summary>
        /// The client is closed before listeners are told, and the field still refers to the closed
        /// client afterwards.
        /// </summary>
        private void HandleSentinelClientDeletedMessage(SentinelDeletedMessage msg)
        {
            _sentinelClient.Close();
            sentinelClientDeleted?.Invoke(msg);
        }
    }
}
