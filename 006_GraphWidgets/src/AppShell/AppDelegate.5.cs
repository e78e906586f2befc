/*
 * Connects to the helper service, applies a license and, when it is not usable, shows the prompt
 * that fits the invalid reason, then acts on the prompt's result. ApplyLicenseAsync is the central
 * path. It applies the license's own status, closes modal windows, and then either shows the
 * registered windows or presents them behind an activation, upgrade, lock or key window. The
 * static licenseStatus remembers the last accepted status, so a later change forces a restart.
 * Small holder classes carry state for configuration and summary predicates, for an alert about
 * other running copies, and for running ApplyLicenseAsync while exposing its task through Worker.
 */
using AppKit;
using c;
using App.StringTables;
using Callbacks;
using Foundation;
using GraphWidgets;
using HubServer;
using LicenseSupport;
using Panels;
using IxdaRex.Mac;
using Remoting;
using SupportRequest = D.DV;
using TraceWindows;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Strings = LocalizationResources.Strings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppShell
{
    public partial class AppDelegate : NSApplicationDelegate
    {
        #region Public methods

        /// <summary>
        /// Asynchronously establish a connection to the helper service. On the initial connect the service connection
        /// is only stored for later use; otherwise it is started right away.
        /// </summary>
        /// <param name="isInitialConnect">Whether this is the initial connection.</param>
        /// <returns>A Task that implements this operation.</returns>
        public async Task<ConnectionContext> ConnectToCollectorAsync(bool isInitialConnect)
        {
            // The returned context's Connection is set to the same Client object this connection
            // holds, so both refer to one helper client.
            ServerConnection2 connection = new ServerConnection2();
            connection.Owner = this;
            connection.Client = await HelperConnector.ConnectAsync(false);

            ConnectionContext collectorConnector = new ConnectionContext();
            collectorConnector.Connection = connection.Client;
            // On the initial connect nothing is started here; the caller gets RunConnectAsync as
            // Reconnect and chooses when to run it. Otherwise ConnectAsync is awaited, so the
            // context is returned only after that attempt finishes.
            if (isInitialConnect)
                collectorConnector.Reconnect = connection.RunConnectAsync;
            else
                await connection.ConnectAsync();

            return collectorConnector;
        }

        /// <summary>
        /// Apply the specified license and ask the user how to proceed when it is not valid.
        /// </summary>
        /// <param name="license">The license to apply.</param>
        /// <returns>A Task that implements this operation.</returns>
        public static async Task ApplyLicenseAsync(ILicense license)
        {
            // A status not yet applied is applied first, so every later check reads the applied
            // state.
            if (!license.IsStatusApplied())
                license.Apply(license.GetStatus());

            // All modal windows are closed and a 300 ms pause follows before any window is shown,
            // hidden or prompted.
            BetterModalController.CloseAll();

            await Task.Delay(300);

            // Unlicensed takes this branch even though the license is invalid, so it never gets a
            // prompt; its windows are simply not shown further down.
            if (license.IsValid() || license.GetStatus() == LicenseStatusMode.Unlicensed)
            {
                if (!license.CanRun())
                {
                    QuitApplication();
                    return;
                }

                // Restarts when the status differs from the remembered one, which stays None until
                // the first pass, or when there are no registered items once IsInitialized2 is
                // true. Example: a first call with Licensed stores Licensed; a later call with any
                // other status restarts instead of continuing.
                if (licenseStatus != LicenseStatusMode.None && license.GetStatus() != licenseStatus || RegisteredItems.Count == 0 && IsInitialized2)
                {
                    AppUpdateService.Restart();
                    return;
                }

                licenseStatus = license.GetStatus();

                // A restore marked pending by an earlier invalid pass hides the registered windows
                // and clears the flag before windows are shown again.
                if (ApplicationVersion.Current().IsRestorePending())
                {
                    RegisteredItems.ForEach(DelegateCache.Instance.HideWindow);
                    ApplicationVersion.Current().SetRestorePending(false);
                }

                if (license.GetStatus() != LicenseStatusMode.Unlicensed)
                    RegisteredItems.ForEach(DelegateCache.Instance.ShowWindowContent);

                // A valid license with no fault may still carry a message, shown once in an
                // OK-only box.
                if (license.GetInvalidReason() == InvalidReason.NO_FAULT && !string.IsNullOrEmpty(license.GetMessage()))
                {
                    await MessageBoxWindow.ShowAsync(CachedText, license.GetMessage(), new string[] { Strings.DialogOkayButton });
                }
                return;
            }

            // Suppressed prompts leave everything as it is: no windows are presented and no dialog
            // appears.
            if (license.IsPromptSuppressed())
                return;

            RegisteredItems.ForEach(DelegateCache.Instance.PresentWindow);
            // The restore flag is true only when a ping server exists and reports collectors; a
            // null server gives false.
            ApplicationVersion.Current().SetRestorePending(PingServer?.HasAnyCollectors() ?? false);

            LicenseDecision decision;
            // Each invalid reason maps to one window whose ShowModalAsync result becomes the
            // decision. The two verification-service reasons share a notice box followed by the
            // license key window.
            switch (license.GetInvalidReason())
            {
                case InvalidReason.NOT_ACTIVATED:
                    decision = await new LicenseActivationWindow().ShowModalAsync(false);
                    break;
                case InvalidReason.UPGRADE_REQUIRED:
                    decision = await new UpgradeWindow().ShowModalAsync(false);
                    break;
                case InvalidReason.MAINTENANCE_EXPIRED:
                    decision = await new UpgradeNoticeWindow().ShowModalAsync(false);
                    break;
                case InvalidReason.LOCKED:
                    decision = await ((ILicenseModal)new LockedCountdownWindow(true, false)).ShowModalAsync(false);
                    break;
                case InvalidReason.VERIFICATION_SERVICE_UNREACHABLE:
                case InvalidReason.VERIFICATION_SERVICE_RESPONSE_INVALID:
                    await MessageBoxWindow.ShowAsync(CachedText, Strings.LicenseServerCheckRequired, new string[] { Strings.DialogOkayButton });
                    decision = await new LicenseKeyWindow(true).ShowModalAsync(false);
                    break;
                default:
                    // Other reasons show a single message, picked in this order: the license's own
                    // message, then the short display message of a no-available-licenses error,
                    // then a formatted text. The license key window follows in every case.
                    if (!string.IsNullOrEmpty(license.GetMessage()))
                    {
                        await MessageBoxWindow.ShowAsync(CachedText, license.GetMessage(), new string[] { Strings.DialogOkayButton });
                    }
                    else if (license.GetError() != null && license.GetError().FullTypeName == typeof(NoAvailableLicensesError).FullName)
                    {
                        await MessageBoxWindow.ShowAsync(CachedText, license.GetError().ShortDisplayMessage, new string[] { Strings.DialogOkayButton });
                    }
                    else
                    {
                        string message = string.Format(StringCache.GetString567(), license.GetInvalidReason(), Environment.NewLine, license.GetMessage());
                        // For the two too-many-activations reasons, the generic text is replaced
                        // by one built from the allowed and used counts.
                        if (license.GetInvalidReason() == InvalidReason.TOO_MANY_ACTIVATIONS || license.GetInvalidReason() == InvalidReason.TOO_MANY_ONLINE_ACTIVATIONS)
                            message = string.Format(StringCache.GetString568(), LicenseText.GetAllowedCount(license), LicenseText.GetUsedCount(license));

                        await MessageBoxWindow.ShowAsync(CachedText, message, new string[] { Strings.DialogOkayButton });
                    }
                    decision = await new LicenseKeyWindow(true).ShowModalAsync(false);
                    break;
            }

            // None ends handling without changing anything.
            if (decision.GetKind() == DialogResultKind.None)
                return;

            // Succeeded applies the license returned by the window, while Confirmed only changes
            // the license service's effective mode.
            if (decision.GetKind() == DialogResultKind.Succeeded)
            {
                decision.GetLicense().Apply(decision.GetStatus());
            }
            else if (decision.GetKind() == DialogResultKind.Confirmed)
            {
                LicenseService.ChangeEffectiveMode(decision.GetStatus());
            }
            else if (decision.GetKind() == DialogResultKind.Cancelled)
            {
                // Cancelling the upgrade prompt loads the default license kind before quitting;
                // any other cancel quits directly.
                if (license.GetInvalidReason() == InvalidReason.UPGRADE_REQUIRED)
                    await LoadLicenseAsync(Licensing2.LicenseKind.Default);

                QuitApplication();
            }
            else
            {
                // Every remaining result stores the chosen key and status, saves and closes all
                // windows, then runs the application again.
                LicenseService.ApplyLicense(decision.GetLicense().GetKey(), decision.GetStatus());

                SaveWindowState();
                CloseAllWindows();
                await RunAsync(true);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Send the specified support request and show any error that occurs.
        /// </summary>
        /// <param name="request">The support request to send.</param>
        static async void SendSupportRequest(SupportRequest request)
        {
            // The error is caught and shown here because an async void method gives its caller no
            // task to observe failures through.
            try
            {
                await SupportReporter.SendBundleReport(request);
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Read which server features are enabled and then initialize the application on the main thread.
        /// </summary>
        /// <returns>A Task that implements this operation.</returns>
        async Task RefreshServerFeaturesAsync()
        {
            // Both flags are awaited one after the other and set before InitializeApplication is
            // queued, so that method sees both values.
            SetSentinelEnabled(await PingServer.IsSentinelEnabledAsync());
            SetMagnetoEnabled(await PingServer.IsMagnetoEnabledAsync());
            BeginInvokeOnMainThread(InitializeApplication);
        }

        #endregion

        #region Closures

        /// <summary>
        /// Matches configurations by the ID of settings.Configurations at index. The index is read
        /// on each call, and that entry must be a BaseConfiguration for the cast to succeed.
        /// </summary>
        private sealed class ClientConfigurationMatchClosure
        {
            public ClientSettings settings;
            public int index;
            public Func<IBaseConfiguration, bool> predicate;

            internal bool MatchesConfiguration(IBaseConfiguration configuration)
            {
                return configuration.ID == ((BaseConfiguration)settings.Configurations[index]).ID;
            }
        }

        /// <summary>
        /// Matches configurations whose ID equals the stored id.
        /// </summary>
        private sealed class ConfigurationIdClosure
        {
            public string id;

            internal bool MatchesId(IBaseConfiguration configuration)
            {
                return configuration.ID == id;
            }
        }

        /// <summary>
        /// Casts each client configuration to BaseConfiguration and matches it against the stored
        /// configuration's ID.
        /// </summary>
        private sealed class ClientConfigurationClosure
        {
            public IBaseConfiguration configuration;

            internal bool MatchesClientConfiguration(ClientConfiguration clientConfiguration)
            {
                return ((BaseConfiguration)clientConfiguration).ID == configuration.ID;
            }
        }

        /// <summary>
        /// Brings this app to the front and shows a critical alert; the chosen value completes the
        /// task source so the awaiting code can continue.
        /// </summary>
        private sealed class ActivateAndAlertClosure
        {
            public TaskCompletionSource<bool> completion;
            public List<NSRunningApplication> runningApplications;

            internal void ShowAlert()
            {
                NSRunningApplication.CurrentApplication.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherWindows);

                List<AlertChoice<int>> choices = new List<AlertChoice<int>>()
                {
                    AlertChoice<int>.Create(StringCache.GetString563(), 0),
                    AlertChoice<int>.Create(StringCache.GetString564(), 1)
                };
                // A third choice appears only when diagnostics logging is enabled; it completes
                // with false like any other unmatched value.
                if (DiagnosticsLog.IsEnabled())
                {
                    choices.Add(new AlertChoice<int>(StringCache.GetString541(), 2));
                }

                int choice = AlertPresenter.Show<int>(StringCache.GetString565(), StringCache.GetString566(), NSAlertStyle.Critical, choices.ToArray());
                // Choice 0 completes with true and quits this app; choice 1 force-terminates every
                // listed running application and completes with false.
                if (choice == 0)
                {
                    completion.SetResult(true);
                    QuitApplication();
                    return;
                }

                if (choice == 1)
                {
                    runningApplications.ForEach(DelegateCache.Instance.ForceTerminateApp);
                    completion.SetResult(false);
                    return;
                }

                completion.SetResult(false);
            }
        }

        private sealed class LicenseApplyClosure
        {
            public AppDelegate owner;
            public ILicense license;

            /// <summary>
            /// Worker is assigned before the await, so other code can watch the running task.
            /// Exceptions are shown in a dialog because this async void method has no caller to
            /// receive them.
            /// </summary>
            internal async void RunAsync()
            {
                try
                {
                    owner.Worker = ApplyLicenseAsync(license);
                    await owner.Worker;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Instance.ShowErrorDialog(ex);
                }
            }
        }

        /// <summary>
        /// Matches summary details whose UniqueID equals the unique id of the window's view model.
        /// </summary>
        private sealed class SummaryMatchClosure
        {
            public ISummaryWindow view;

            internal bool MatchesSummary(ISummaryDetails details)
            {
                return details.UniqueID == view.ViewModel.GetUniqueId();
            }
        }

        #endregion
    }
}
