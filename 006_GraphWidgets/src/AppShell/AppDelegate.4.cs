/*
 * Handles application startup, session restoration and the connection to the background service.
 * Services come from one of two paths: InitializeServicesAsync starts an in-process
 * ServerController, while ServerConnection2 wraps a BasicTcpClient in remote proxies for the ping,
 * license, alert and screen services. Each path stores its services through the static setters and
 * only then calls OnServicesReady, so code that runs there can read them. Other helpers restore
 * trace windows, apply a changed cloud agent configuration, offer to move the app into
 * Applications, and open one trace window per host taken from a parsed URL.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using Remoting;
using ScreenService;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using App.StringTables;
using c;
using e;
using E;
using D;
using TraceWindows;
using GraphWidgets;
using HubServer;

namespace AppShell
{
	public partial class AppDelegate : NSApplicationDelegate
	{
		private static async Task ApplyPowerUpUrlAsync(ParsedUrl url)
		{
			// When no license manager exists, the power-up URL is dropped and nothing is reported.
			if (GetLicenseManager() != null)
				await GetLicenseManager().HandlePowerUpUrlAsync(new Uri(url.GetUrl()));
		}

		private static async void StartServices()
		{
			try
			{
				// Nothing awaits this method, so a failure from RunAsync is seen only through the
				// error dialog.
				await RunAsync(true);
			}
			catch (Exception ex)
			{
				ExceptionReporter.Instance.ShowErrorDialog(ex);
			}
		}

		private static async Task RestoreCollectorSessionsAsync()
		{
			var sessions = GetController().GetCollectorSessionData();
			// Saved collector sessions are reopened one at a time. With none saved, one trace
			// window is obtained or created, so the app never starts without a window.
			if (sessions.Any())
			{
				foreach (var session in sessions)
					await OpenTraceWindowAsync(session.SessionID, null, true);
			}
			else
				await GetOrCreateTraceWindowAsync();
		}

		private static async Task CloseAdHocSessionsAsync()
		{
			await GetController().CloseAdHocsSessionsAsync();
		}

		private async Task UpdateCloudConfigAsync()
		{
			try
			{
				var currentAgentConfiguration = GetCloudAgentConfig();
				if (currentAgentConfiguration != null)
				{
					var storedAgentConfiguration = GetController().GetAgentConfigSettings();
					// Check if online/cloud details have changed for this agent/device.
					if (storedAgentConfiguration.ConfigLinkID != currentAgentConfiguration.ConfigLinkID)
					{
						if (IsMagnetoEnabled || IsMagnetoConfigured())
						{
							// If the user declines, the stored cloud connection is kept and the
							// new configuration is not applied.
							if (!AlertPresenter.Confirm(StringCache.ClearConfigTitle(), StringCache.ClearConfigMessage()))
								return;
							await GetController().ClearCloudConnectConfigAsync();
						}
						currentAgentConfiguration.AgentName = StringCache.DefaultText();
						// The agent is updated only when the daemon plist is installed or the app
						// runs in local service mode. Otherwise a service install is requested and
						// the new configuration is not pushed in this call.
						if (DaemonInstaller.IsPlistInstalled || IxdaRex.Mac.CommandLineOptions.Instance.LocalServiceMode)
						{
							await GetController().UpdateAgentFromConfig(currentAgentConfiguration);
						}
						else
							RequestServiceInstall();
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionReporter.Instance.ShowErrorDialog(ex);
			}
		}

		private async Task InitializeServicesAsync()
		{
			var server = new ServerController();
			await server.StartAsync(null);
			SetPingServer(server.PingServer);
			SetAlertSystem(server.Alerts);
			SetScreenService(server.Screens);
			SetLicenseService(server.LicenseService);
			SetSettingStorage(server.Settings);
			// The five services above are set before this call so its handlers can use them. The
			// in-process path then leaves the fully-connected flag false.
			OnServicesReady();
			SetFullyConnected(false);
			// Service mode is on when either command-line service flag is set.
			global::a.RuntimeOptions.IsServiceMode = IxdaRex.Mac.CommandLineOptions.Instance.ServiceMode || IxdaRex.Mac.CommandLineOptions.Instance.LocalServiceMode;
		}

		private static async void OfferMoveToApplications()
		{
			try
			{
				var alert = new NSAlert()
				{
					MessageText = StringCache.MoveAppTitle(),
					InformativeText = StringCache.MoveAppMessage()
				};
				alert.AddButton(StringCache.ConfirmButton());
				alert.AddButton(StringCache.CancelButton());
				// AppKit returns 1000 for the first added button, which here is the confirm
				// button.
				if (alert.RunModal() == 1000)
				{
					if (await DaemonInstaller.RunInstallAsync(false, true))
					{
						// An app already at the install location only relaunches. Otherwise the
						// current bundle is deleted or trashed, the installed copy is relaunched
						// by name, and this instance quits.
						if (DaemonInstaller.IsRunningFromInstallLocation)
							RelaunchApplication();
						else
						{
							LetsMove.DeleteOrTrash(NSBundle.MainBundle.BundlePath);
							LetsMove.Relaunch(DaemonInstaller.AppNameProvider.Invoke());
							QuitApplication();
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				ExceptionReporter.Instance.ShowErrorDialog(ex);
			}
		}

		private sealed class TraceMessageFormatter
		{
			public Remoting.Message Message;
			public TraceMessageFormatter()
			{
			}
			internal string Describe()
			{
				// Message must be assigned before this is called.
				return StringCache.TracePrefix() + Message.GetTraceDescription();
			}
		}

		private sealed class ScanHostsRunner
		{
			public ParsedUrl Source;
			public ScanHostsRunner()
			{
			}
			internal async void Start()
			{
				try
				{
					// Hosts are handled in order, each in a newly created window. A null
					// controller skips that host, and the first exception stops the remaining
					// hosts.
					foreach (var line in Source.GetHosts())
					{
						var sessController = await CreateTraceWindowAsync();
						if (sessController != null)
							await sessController.StartTraceForTargetAsync(line, true);
					}
				}
				catch (Exception ex)
				{
					ExceptionReporter.Instance.ShowErrorDialog(ex);
				}
			}
		}

		private sealed class ServerConnection2
		{
			public BasicTcpClient Client;
			public AppDelegate Owner;
			public ServerConnection2()
			{
			}
			internal async Task ConnectAsync()
			{
				// Handlers are attached before any remote call, so exceptions and connection
				// changes during setup are observed. Message tracing is attached only when
				// diagnostics and its category are enabled.
				Client.ContextExceptionEvent += HandleClientException;
				if (DiagnosticsLog.IsEnabled() && DiagnosticsLog.IsCategoryEnabled(StringCache.CachedString853()))
					Client.TraceMessage += LogTraceMessage;
				// Registering Close here disposes the client before the daemon is removed.
				DaemonInstaller.BeforeRemoveCallback += Close;
				Client.ConnectionChangedEvent += OnConnectionChanged;
				SetPingServer(new RemotePingServer(Client.GetSingletonServiceIDByName(StringCache.CachedString953()), Client));
				GetController().RegisterHandler(new SettingsChangedHandler(Owner.OnSettingsChangedAsync));
				GetController().RegisterHandler(new ShowSummaryHandler(ShowSummaryAsync));
				GetController().RegisterHandler(new CreateCollectorHandler(CreateCollectorAsync));
				GetController().RegisterHandler(new OpenSummaryWindowHandler(OpenSummaryWindowAsync));
				GetController().RegisterHandler(new ErrorReportHandler(ReportError));

				var licenseService = new RemoteLicenseService(Client.GetSingletonServiceIDByName(StringCache.CachedString954()), Client);
				SetLicenseService(licenseService);
				// The license is loaded before column registration, which reads LicenseState.
				await licenseService.GetCurrentLicenseAsync();

				SetAlertSystem(new RemoteAlertSystem(Client.GetSingletonServiceIDByName(StringCache.CachedString955()), Client));
				SetScreenService(new RemoteScreenService(Client.GetSingletonServiceIDByName(StringCache.CachedString956()), Client));
				SetSettingStorage(new SettingStorage(ApplicationVersion.Current().Persistence(), new ReadResourceFileDelegate(ResourceLoader.Instance.GetStringOrDefault)));
				Owner.OnServicesReady();

				var hostStatDefs = GetController().GetAllHostStatDefs();
				Owner.SetMagnetoEnabled(await GetController().IsMagnetoEnabledAsync());
				if (Owner.IsMagnetoEnabled)
				{
					var magnetoConnInfo = await GetController().GetMagnetoConnectionInfo();
					Owner.HandleMagnetoState(magnetoConnInfo.ConnectionState);
				}

				AlertPackageLoader.RegisterLicensedColumns(LicenseState().StatusMode());
				AlertPackageLoader.RegisterCustomColumns(GetSettingStorage());
				SetHostStatCatalog(new HostStatCatalog(hostStatDefs));
				// Metric definitions become metric columns. Every other definition becomes a
				// property column with default text.
				foreach (var columnDef in ColumnDefaults.DefaultColumns)
				{
					var metricColumn = columnDef as MetricColumnDef;
					if (metricColumn != null)
						GlobalColumns().Insert(new MetricColumn(metricColumn.Metric()));
					else
						GlobalColumns().Insert(new PropertyColumn(columnDef.Name, StringCache.DefaultText()), false);
				}
				// Both grids are built after the global columns are filled, and both views share
				// the same column set.
				SetStatisticsGrid(ColumnDefaults.CreateGrid(GridType.SessionStatistics, LicenseState().StatusMode(), Owner.GetNetworkConnectionType(), null));
				StatisticsView().SetColumns(GlobalColumns());
				SetHistoryGrid(ColumnDefaults.CreateGrid(GridType.SessionSummaryHistory, LicenseState().StatusMode(), Owner.GetNetworkConnectionType(), null));
				HistoryView().SetColumns(GlobalColumns());
				// This flag is set only after every step above succeeds. An exception earlier
				// leaves it unset.
				SetFullyConnected(true);
				global::a.RuntimeOptions.IsServiceMode = true;
			}
			internal void Close()
			{
				Client?.Dispose();
			}
			internal void OnConnectionChanged(IClientTransport transport, Remoting.ConnectionState state)
			{
				// Only reconnection is handled, and the handler is moved to the main thread.
				if (state == Remoting.ConnectionState.Reconnected)
				{
					Owner.BeginInvokeOnMainThread(HandleReconnected);
				}
			}
			internal Task RunConnectAsync()
			{
				return ConnectAsync();
			}
		}
	}
}
