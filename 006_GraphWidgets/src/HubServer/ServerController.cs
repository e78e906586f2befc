/*
 * Wires up the hub's server side: it builds the list of packet generators allowed by the current
 * license, registers alert actions and conditions from resource packages, and starts, stops or
 * restarts the self-hosted web server as settings and license state change. Settings,
 * LicenseService, PingServer, Alerts and Screens have private setters that are never assigned
 * here, so they must be set before the methods that read them run. Web server starts go
 * StartWebServer to RunWebServer, which checks pro mode and build age before calling
 * SelfHostedWebServer.Start; OnSettingsChanged and OnLicenseChanged reuse that path. A device
 * change writes a session file, launches another process with it and then kills the current
 * process.
 */
namespace HubServer
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Threading.Tasks;
	using System.Reflection;
    using System.Net.Http;
    using System.Diagnostics;
	using System.IO;
    using System.Linq;
	using MagHubShared.Data_Transfer_Objects;
	using Seldevel.Controller;
    using Seldevel.Licensing;
    using Seldevel.PacketGenerator;
    using App.Networking;
    using Seldevel.PacketGenerator.Apple;
	using Foundation;
	using Seldevel.Settings.Server;
    using Seldevel.Alerts.Conditions;
    using Seldevel.Alerts.Actions;
    using Seldevel.Alerts;
    using Newtonsoft.Json.Linq;
    using Seldevel.Model;
    using Seldevel.Settings;
    using NGraphics;
    using ScreenService;
    using SelfHostedWebAPI;
    using SelfHostedWebAPI.Services;
    using App.StringTables;
    using AppShell;
    using Callbacks;
    using GraphWidgets;
    using TraceWindows;
    using A;
    using c;
    using C;
    using D;
    using e;
    using E;
    using f;
    using F;
    using Path = System.IO.Path;
    using File = System.IO.File;
    using AccentStyle = Caching.ChartType;

    public partial class ServerController
	{
        private const string CoreFoundationPacketGenName = "CoreFoundationPacketGen";

        private NetworkReachabilityMonitor _reachabilityMonitor;

		private List<PacketGenInfo> packetGenerators;

        /// <summary>
        /// Reassigned to RunWebServer on every StartWebServer call, just before it is invoked.
        /// </summary>
        private Action _startWebServer;

        private UpdateInstaller _updateInstaller;

        public ApplicationContext PingServer { get; private set; }

        public SettingStorage Settings { get; private set; }

        public ServerConfig Config { get; private set; }

        public HelperFiles Gateway { get; private set; }

        public LicenseActivator Diagnostics { get; private set; }

        public LicenseManager LicenseService { get; private set; }

        public AlertSystem Alerts { get; private set; }

        public ScreenServer Screens { get; private set; }

        /// <summary>
        /// Copied from the web server settings in RunWebServer right before the server is started.
        /// </summary>
        private string WebServerPassword { get; set; }

		public ServerController()
		{
		}

        /// <summary>
        /// Does nothing unless DetailedInfoLogging is on. Otherwise it formats m with args through
        /// DoFormat, wraps the text in an Exception that is never thrown, and sends it to
        /// ExceptionReporter.ReportSilently. Detail entries thus travel the error-reporting channel
        /// without showing a dialog.
        /// </summary>
        private void LogDetail(string m, params object[] args) {

			bool writeToSyetemLog = Settings.GetServerSettings().DetailedInfoLogging;

			if (!writeToSyetemLog)
			{
				return;
			}

			string message = m.DoFormat(args);

			var ex = new Exception(message);

			ExceptionReporter.Instance.ReportSilently(ex);
		}

        /// <summary>
        /// Polls URL m until a GET succeeds, then opens m with Process.Start and stops. Any failure
        /// (a network error, a non-success status rejected by EnsureSuccessStatusCode, or a
        /// Process.Start error) is swallowed and the loop retries. The deadline n counts from the
        /// first call in UTC; once it passes, the method returns without opening anything. One
        /// HttpClient serves every attempt.
        /// </summary>
        private async Task OpenWhenAvailableAsync(string m, TimeSpan n) {
            DateTime requestStart = DateTime.UtcNow;
            using (HttpClient httpClient = new HttpClient()) {
                while (true) {
                    // The deadline is checked only at the top of each pass, so an attempt that
                    // starts just before it still runs to completion.
                    if ((requestStart + n) < DateTime.UtcNow) {
                        break;
                    }

                    try {
                        // The 50 ms wait comes before the request, so even the first attempt is
                        // delayed, and failed attempts are spaced at least that far apart.
                        await Task.Delay(TimeSpan.FromMilliseconds(50));

                        HttpResponseMessage response = await httpClient.GetAsync(m);
                        response.EnsureSuccessStatusCode();

                        Process.Start(m);
                        break;
                    } catch (Exception) {
                    }
                }
            }
		}

        /// <summary>
        /// Resets each configuration whose engine has an empty PingTypeID, or one matching no
        /// loaded generator ID (case-insensitive), to the first built-in generator's ID.
        /// Configurations without an Engine are skipped, and a null Configurations list counts as
        /// empty. Settings are saved only if at least one value changed. LoadPacketGenerators must
        /// run first, because packetGenerators is null until then.
        /// </summary>
        private void EnsureValidPingTypes(ServerSettings m) {
            bool changesWereMode = false;
            foreach (var config in m.Configurations ?? new List<ServerConfiguration>())
            {
                if (config.Engine != null && (string.IsNullOrEmpty(config.Engine.PingTypeID) ||
                                              !packetGenerators.Any(packetGenInfo => config.Engine.PingTypeID.Equals(packetGenInfo.ID, StringComparison.OrdinalIgnoreCase))))
                {
                    config.Engine.PingTypeID = StringCache.CachedString393();
                    changesWereMode = true;
                }
            }

            if (changesWereMode)
            {
                Settings.SaveServerSettings(m);
            }
		}

        private void StartWebServer()
        {
			_startWebServer = RunWebServer;
			// StartWebServer only calls RunWebServer here; RunWebServer can still return early
			// when the license is not in pro mode.
			if (LicenseService.GetCurrent().IsSidekickMode() || Settings.GetServerSettings().WebServerSettings.ServerEnabled)
			{
				_startWebServer();
			}
		}

        /// <summary>
        /// The order of the checks matters. First, a running server that needs no restart gets the
        /// new settings in place. Next, the server is stopped if its running state disagrees with
        /// ServerEnabled or a restart is needed. Last, it is started if it is now stopped and
        /// enabled. For example, running, enabled and needing a restart gives a stop followed by a
        /// start; running with ServerEnabled false gives a stop only. The start is not awaited,
        /// because RunWebServer is async void.
        /// </summary>
        private Task OnSettingsChanged(ISettingsChangedEventArgs m)
        {
            var settings = Settings.GetServerSettings().WebServerSettings;
            var needsRestart = SelfHostedWebServer.RestartIsNeeded(settings);
            if (!needsRestart && SelfHostedWebAPI.SelfHostedWebServer.IsRunning)
            {
                SelfHostedWebServer.UpdateSettings(settings);
            }

            if (SelfHostedWebAPI.SelfHostedWebServer.IsRunning != settings.ServerEnabled || needsRestart)
            {
                SelfHostedWebAPI.SelfHostedWebServer.Stop();
            }

            if (!SelfHostedWebAPI.SelfHostedWebServer.IsRunning && settings.ServerEnabled)
            {
                StartWebServer();
            }
            return Task.CompletedTask;
		}

        /// <summary>
        /// Rebuilds the generator list from scratch on each call. The ICMP and UDP generators are
        /// always added, in that order. The TCP generator is added only when
        /// DiagnosticsLog.SupportsTcp is true and a helper path exists. Generators from
        /// AlertPackageLoader are added only when m is not CommunityTrial and n is false.
        /// </summary>
        private void LoadPacketGenerators(LicenseStatusMode m, bool n) {
            packetGenerators = new List<PacketGenInfo>();

            // Shared meta factory for the built-in generators. It returns null when no settings
            // are passed. Otherwise it loads the stored meta for the generator's ID and replaces
            // its Settings with the serialized settings.
            MetaStuffFactory getMetaSettingsToUse = (packetGeneratorInfo, settings) =>
            {
                if (settings != null)
                {
                    IMetaStuff metaSettings = Settings.GetMetaStuff(packetGeneratorInfo.ID);
                    metaSettings.Settings = new MetaUI.MetaSettings(settings).Serialize(false);
                    return metaSettings;
                }

                return null;
            };

            // This first entry's ID is the fallback that EnsureValidPingTypes writes into
            // configurations with unknown ping types.
            packetGenerators.Add(
				new PacketGenInfo
				{
					ID = StringCache.CachedString393(),
					Name = StringCache.CachedString394(),
					GenericPacketType = GenericPacketType.Ipv4_ICMP,
					RequiredLicenseMode = LicenseStatusMode.CommunityTrial,
                    CreateGenerator = info => new CoreFoundationPacketGen(),
                    CreateSettings = info => new CoreFoundationPacketGenSettings(),
					SettingMetaFactory = getMetaSettingsToUse
				});

			packetGenerators.Add(new PacketGenInfo { ID = StringCache.CachedString395(), Name = StringCache.CachedString396(), GenericPacketType = GenericPacketType.Ipv4_UDP, RequiredLicenseMode = LicenseStatusMode.TrialLicense,
                CreateGenerator = info => new UnixUdpPacketGen(),
                CreateSettings = info => new UnixUdpPacketGenSettings(),
				SettingMetaFactory = getMetaSettingsToUse
					});

			if (DiagnosticsLog.SupportsTcp() &&
				!string.IsNullOrEmpty ( ArmCorePacketGen.GetHelperPath ( ) ) )
			{
				var tcpPacketGenInfo = new PacketGenInfo
				{
					ID = StringCache.CachedString397(),
					Name = StringCache.CachedString398(),
					CreateGenerator = info => new ArmCorePacketGen(),
					CreateSettings = info => new ArmCorePacketGenSettings(),
					SettingMetaFactory = (info, stuff) => {
                        // Unlike the shared factory, this factory ignores both arguments and
                        // always returns a new MetaStuff with fixed traits, template and settings.
                        return new MetaStuff
                        {
                            Traits = Resources.tcpSocketPacketGenTraits,
                            Template = StringCache.CachedString836(),
                            Settings = StringCache.CachedString836()
                        };
                    }
				};

				packetGenerators.Add(tcpPacketGenInfo);
			}

			if (m != LicenseStatusMode.CommunityTrial && !n)
			{
				packetGenerators.AddRange(AlertPackageLoader.EnumeratePacketGenerators(m));
			}
		}

        /// <summary>
        /// Registers alert actions, then conditions. ModifySummary, RouteAdjustment and
        /// MOSCondition are registered only in PowerUp mode. Only the conditions collection is
        /// cleared here before registering.
        /// </summary>
        private void RegisterAlerts(LicenseStatusMode m) {
            // The configuration callback runs each time an action is built through its
            // Constructor. It fills an empty LogFile with a path in the user data folder built
            // around DefaultLogFileName.
            RegisterAlertAction<LogToFile>(StringCache.CachedString399(), alertAction => 
            {
                if (string.IsNullOrEmpty(alertAction.LogFile))
                {
                    alertAction.LogFile = Path.Combine(
                        DirectoryLocator.GetUserDataFolder(),
                        StringCache.CachedString837() + alertAction.DefaultLogFileName + StringCache.CachedString838());
                }
            });

			RegisterAlertAction<PlaySound>(StringCache.CachedString400(), alertAction =>
			{
				alertAction.HandleSoundCallback = AlertActionsCallbacks.PlaySound;
			});

			RegisterAlertAction<WebRestCall>(StringCache.CachedString401());

			if (m == LicenseStatusMode.PowerUp)
			{
				RegisterAlertAction<ModifySummary>(StringCache.CachedString402());
			}

			RegisterAlertAction<SendEmail>(StringCache.CachedString403(), alertAction =>
			{
				// SendEmail and SaveImage get the same setup: an Apple image canvas at scale 1,
				// plus platform info made of the current version string, the Mac accent style, a
				// fixed product name and an empty extra value.
				alertAction.CreatePlatformCanvas = (size) => new global::NGraphics.ApplePlatform().CreateImageCanvas(size, 1d, true);
				alertAction.PP2ExportPlatformInfo = (out string version, out AccentStyle style, out string product, out string extra) =>
				{
					version = VersionInfo.GetVersionString();
					style = AccentStyle.Mac;
					product = StringCache.CachedString839();
					extra = string.Empty;
				};
			});

			RegisterAlertAction<SaveImage>(StringCache.CachedString404(), alertAction =>
			{
				alertAction.CreatePlatformCanvas =  (size) => new global::NGraphics.ApplePlatform().CreateImageCanvas(size, 1d, true);
				alertAction.PP2ExportPlatformInfo = (out string version, out AccentStyle style, out string product, out string extra) =>
				{
					version = VersionInfo.GetVersionString();
					style = AccentStyle.Mac;
					product = StringCache.CachedString839();
					extra = string.Empty;
				};
			});

			if (m == LicenseStatusMode.PowerUp)
			{
				RegisterAlertAction<RouteAdjustment>(StringCache.CachedString405());
			}

			RegisterAlertAction<AddComment>(StringCache.CachedString406());

			RegisterAlertAction<SavePP2Action>(StringCache.CachedString407(), alertAction =>
			{
				if (string.IsNullOrEmpty(alertAction.PP2Path))
				{
					// An empty PP2Path defaults to the user data folder.
					alertAction.PP2Path = DirectoryLocator.GetUserDataFolder();
				}
			});

            Alerts.AlertConditions.Clear();

			RegisterAlertCondition<LatencyOverTimeCondition>(StringCache.CachedString408());

			RegisterAlertCondition<LatencySampleCountCondition>(StringCache.CachedString409());

			RegisterAlertCondition<RouteHasIPCondition>(StringCache.CachedString410());

			RegisterAlertCondition<RouteChangedCondition>(StringCache.CachedString411());

			RegisterAlertCondition<TimerCondition>(StringCache.CachedString412());

			if (m == LicenseStatusMode.PowerUp)
			{
				RegisterAlertCondition<MOSCondition>(StringCache.CachedString413());
			}
		}

        /// <summary>
        /// Creates one T0 only to read its type ID, name and cloud flag. The Constructor it
        /// registers builds new instances and reads PingServer, Alerts and LicenseService when it
        /// runs, not at registration. It then applies the optional settings callback. The package
        /// JSON is read through Screens from a resource path built around common, and its three
        /// include names are resolved under common. Any failure is rethrown with common in the
        /// message and the original as the inner exception.
        /// </summary>
        public void RegisterAlertAction<T0>(string common, Action<T0> settings = null) where T0 : AlertAction, new() {
			try
			{
				var alertActionType = new AlertActionType();
				T0 ActionInstance = new T0();
				alertActionType.ID = ActionInstance.TypeID;
				alertActionType.Name = ActionInstance.TypeName;
				alertActionType.CloudAccessible = ActionInstance.CloudAccessible;
				alertActionType.Constructor = () =>
				{
					var action = new T0()
					{
						ActionType = alertActionType.ID, PingServer = PingServer, AlertSystem = Alerts,
						LicenseService = LicenseService,
					};
					settings?.Invoke(action);
					return action;
				};
				var package = JObject.Parse(Screens.GetStringResource(StringCache.CachedString414() + common + StringCache.CachedString415()));
				alertActionType.Package = package;
				alertActionType.Path = common;
				alertActionType.EditorIncludeFilename = GetFullPath(common, package.Value<string>(StringCache.CachedString416()));
				alertActionType.MetaIncludeFilename = GetFullPath(common, package.Value<string>(StringCache.CachedString417()));
				alertActionType.ClientJSFilename = GetFullPath(common, package.Value<string>(StringCache.CachedString418()));
				Alerts.AlertActions.Add(alertActionType.ID, alertActionType);
			}
			catch(Exception ex)
			{
				throw new Exception(StringCache.CachedString419() + common + StringCache.CachedString420() + ex.Message, ex);
			}
		}

        /// <summary>
        /// Returns an empty string when filename is null or empty, rather than a path ending in the
        /// separator.
        /// </summary>
        private string GetFullPath(string path, string filename) {
			if (string.IsNullOrEmpty(filename))
			{
				return string.Empty;
			}

			return StringCache.CachedString414() + path + StringCache.CachedString421() + filename;
		}

        /// <summary>
        /// Handles three cases. If the license is inactive, not CommunityTrial, and PingServer
        /// exists, running collectors are paused (blocking until done), the trial is marked
        /// expired, and the web server is restarted. Any other inactive license only sets the flag.
        /// An active license that is still flagged expired, with PingServer set, clears the flag
        /// and restarts the server. An active license without the flag changes nothing.
        /// </summary>
        private void OnLicenseChanged(ILicense license) {
			if (!license.IsActive() && (license.LicenseStatus() != LicenseStatusMode.CommunityTrial && PingServer != null))
			{
				PingServer.PauseAllRunningCollectorsAsync().GetAwaiter().GetResult();
				SelfHostedWebServer.TrialIsExpired = true;
                HandleSetupForWebServerExpiredLicense();
			}
			else if (!license.IsActive())
			{
				SelfHostedWebServer.TrialIsExpired = true;
			}
            else if (license.IsActive() && SelfHostedWebServer.TrialIsExpired && PingServer != null)
            {
                SelfHostedWebServer.TrialIsExpired = false;
                HandleSetupForWebServerExpiredLicense();
            }
        }

        /// <summary>
        /// Always stops a running server and then starts it again if it is enabled, so the server
        /// picks up the new TrialIsExpired value.
        /// </summary>
        private void HandleSetupForWebServerExpiredLicense()
        {
            var settings = Settings.GetServerSettings().WebServerSettings;
            if (SelfHostedWebServer.IsRunning)
            {
                SelfHostedWebServer.Stop();
            }

            if (!SelfHostedWebServer.IsRunning && settings.ServerEnabled)
            {
                StartWebServer();
            }
		}

		/// <summary>
		/// Resolves packages the same way as RegisterAlertAction, but errors are not wrapped. New
		/// instances get only their ConditionType.
		/// </summary>
		public void RegisterAlertCondition<T0>(string common) where T0 : AlertCondition, new() {
			AlertConditionType conditionType = new AlertConditionType();
			T0 ConditionInstance = new T0();
			conditionType.ID = ConditionInstance.TypeID;
			conditionType.Name = ConditionInstance.TypeName;
			conditionType.Constructor = () => { return new T0 { ConditionType = conditionType.ID }; };
			conditionType.Path = common;
			var package = JObject.Parse(Screens.GetStringResource(StringCache.CachedString414() + common + StringCache.CachedString415()));
			conditionType.Package = package;
			conditionType.EditorIncludeFilename = GetFullPath(common, package.Value<string>(StringCache.CachedString416()));
			conditionType.MetaIncludeFilename = GetFullPath(common, package.Value<string>(StringCache.CachedString417()));
			conditionType.ClientJSFilename = GetFullPath(common, package.Value<string>(StringCache.CachedString418()));
			Alerts.AlertConditions.Add(conditionType.ID, conditionType);
		}

        private void OnNextTraceStarted(INextTraceStartedEventArgs m) {

        }

        /// <summary>
        /// Writes the session to a temp file and starts the program named by the cached string,
        /// passing that file's path as its argument. Output goes to DatabaseFolder when it is set,
        /// otherwise to the app settings folder.
        /// </summary>
        private Task OnDeviceChange(DeviceChangeEventArgs m)
        {
	        try
	        {
		        string outputDir = DirectoryLocator.GetAppSettingsFolder();

		        string dbFolder = Settings.GetServerSettings().DatabaseFolder;

		        if (!string.IsNullOrEmpty(dbFolder))
		        {
			        outputDir = dbFolder;
		        }

                // Invoking relaunch script to close and reopen app

                var xmlString = SessionXml.GetSessionXmlString(m, outputDir);
                string appName = StringCache.CachedString422();
		        var strBuilder = new StringBuilder(xmlString);
				var tempFile = Path.Combine(Path.GetTempPath(), StringCache.CachedString423());
		        // After the session XML, a line holding the temp file's own path is appended, so
		        // the file records where it lives.
		        strBuilder.AppendLine(StringCache.CachedString424() + tempFile + StringCache.CachedString319());
				File.WriteAllText(tempFile, strBuilder.ToString());
		        var fileName = Path.GetFileName (appName);
		        var workingDirectory = Path.GetDirectoryName(appName);
				
		        var shellCommand = new ProcessStartInfo
		        {
			        FileName = fileName,
			        WorkingDirectory = workingDirectory,
			        Arguments = tempFile
		        };
		        Process shell = new Process();
		        shell.StartInfo = shellCommand;
		        shell.Start();
	        }
	        catch (Exception ex)
	        {
		        // Failures are shown in a dialog, but the process is still killed below.
		        ExceptionReporter.Instance.ShowErrorDialog(ex);
	        }

			// Kills the current process on a pool thread after the relaunch attempt, whether or
			// not that attempt succeeded.
			Task.Run(() => Process.GetCurrentProcess().Kill());

			return Task.CompletedTask;
        }

        private IClientInfo GetClientInfo() 
        {
            bool serviceRunning = false;
            var myPpid = Mono.Unix.Native.Syscall.getppid();
            // A parent process ID of 1 means this process was started directly by the system's
            // init process (launchd on macOS), so it is reported as running as a service.
            if (myPpid == 1) {
                serviceRunning = true;
            }

            IClientInfo exClientInfo = new SentinelInfo
            {
                LastMessageDateTime = DateTime.Now,
                ServiceRunning = serviceRunning,
                Platform = (int) ApplicationVersion.Host().Platform(),
                Version = ApplicationVersion.Current().Version(),
                MachineID = ApplicationVersion.Host().MachineId(),
                MachineName = ApplicationVersion.Host().MachineName(),

            };
            return exClientInfo;
        }

        private ILicense GetLicense() 
        {
            return LicenseService.GetCurrent();
        }

        private void ApplyLicense(ILicense m) {
            LicenseService.ApplyLicense(m.Username(), m.LicenseStatus());
        }

        private async Task HandlePowerUpUrlAsync(ParsedUrl m) 
        {
            if (LicenseService != null)
            {
                // new Uri throws if the parsed URL is not a valid absolute URI.
                await LicenseService.HandlePowerUpUrlAsync(new Uri(m.URL()));
            }
        }

        private LicenseStatusMode GetLicenseStatus() 
        {
            return LicenseService.GetCurrent().LicenseStatus();
        }

        private FlexStorage.StoragePeriod GetStoragePeriod()
        {
            // The stored integer is cast straight to StoragePeriod without checking its range.
            return (FlexStorage.StoragePeriod)Settings.GetServerSettings().FlexStoragePeriod;
        }

        private Task LaunchSite()
        {
            // The URL comes from a format string filled with the configured port, and the page
            // gets up to five minutes to respond before the attempt is given up.
            return OpenWhenAvailableAsync(string.Format(StringCache.CachedString425(), Settings.GetServerSettings().WebServerSettings.Port), TimeSpan.FromMinutes(5));
        }

        private LicenseStatusMode GetCurrentLicenseStatus()
        {
	       return LicenseService.GetCurrent().LicenseStatus();
        }

        private object GetServerSettings() 
        {
            return Settings.GetServerSettings();
        }

        private object IsMagnetoEnabled() 
        {
            return PingServer.IsMagnetoEnabled();
        }

        private object GetPingServerState() 
        {
            return PingServer.GetStatus();
        }

        private IClientInfo GetSentinelInfo() 
        {
            return GetClientInfo();
        }

	    private string GetDownloadFolder()
        {
	       return Settings.GetDownloadFolder();
        }

        /// <summary>
        /// async void, so callers cannot await it; every failure during setup is caught here and
        /// shown in a dialog. It returns silently unless the license is in pro mode.
        /// ServerConnection.Create is waited on synchronously through Result.
        /// </summary>
        private async void RunWebServer()
        {
	        try
	        {
		        if (!LicenseService.GetCurrent().IsProMode())
		        {
			        return;
		        }

		        var serverConnection = ServerConnection.Create(null, PingServer, LicenseService, Alerts, Screens).Result;
		        CanvasCreationDelegate createCanvas = (size) => Platforms.Current.CreateImageCanvas(size, 1d, true);

		        // Stop if this build has expired.
		        if (HealthUtil.IsStopAhead())
		        {
			        // Build age is taken from the last write time of the executing assembly's
			        // file. For example, a file written 200 days ago is past the 180-day limit, so
			        // the server is not started.
			        DateTime buildDate = new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime;
			        var expireDate = buildDate + TimeSpan.FromDays(180);
			        if (DateTime.Now > expireDate)
			        {
				        return;
			        }
		        }

		        WebServerPassword = Settings.GetServerSettings().WebServerSettings.Password;

		        // Start the web server
		        await Task.Run(() => SelfHostedWebServer.Start(serverConnection, Settings,
			        createCanvas, NSBundle.MainBundle.ResourcePath, DirectoryLocator.GetAppSettingsFolder(),
			        ex =>
			        {
				        // Errors raised while the server runs are reported here; startup failures
				        // reach the outer catch. The final argument is true when the helper client
				        // is running or the app is in sidekick mode.
				        ExceptionReporter.Instance.ShowException(ex, true, null, null, null);
			        }, HelperClient.IsClientRunning() || AppDelegate.IsSidekickMode()));
	        }
	        catch (Exception ex)
	        {
		        ExceptionReporter.Instance.ShowErrorDialog(ex);
	        }
        }
    }
}
