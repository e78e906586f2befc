/*
 * Runs the app's startup sequence and holds the small helpers used around it. RunLaunchAsync runs
 * once: it sets up logging, may move the bundle into Applications and relaunch, checks whether to
 * quit, applies updates and the license, registers remote commands with PingServer, reads feature
 * states to set up menus, builds the grid models, then loads remote data. The alert helper classes
 * carry an owner reference and event args so AppKit callbacks can reach AppDelegate state, and
 * IsCloudPending with FrozenAlert lets repeated offline notices merge into one sheet.
 * DelegateCache keeps one shared instance whose methods are handed out as predicates, projections
 * and handlers.
 */
using AppKit;
using Seldevel.Settings;
using Seldevel.ViewModel;
using Foundation;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Common;
using Remoting;
using Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.StringTables;
using C;
using D;
using TraceWindows;
using HubServer;
using GraphWidgets;
using c;
using Callbacks;
using NLog;

namespace AppShell
{
    public partial class AppDelegate : NSApplicationDelegate
    {
        #region Launch

        /// <summary>
        /// Returns null on every path, so the object result carries no data. Any exception that
        /// escapes the main try block is shown and awaited until the reporter completes, and then
        /// the app quits.
        /// </summary>
        async Task<object> RunLaunchAsync()
        {
            // Cleared at the start and set true only at the end. Every early return below happens
            // inside the try block and skips that final assignment, so LaunchFinished stays false
            // on those paths.
            LaunchFinished = false;

            // Logger creation is guarded on its own, so a logging failure shows an error dialog
            // without stopping the launch.
            try
            {
                Log2 = DirectoryLocator.LogFactory.GetLogger(StringCache.GetString477());
            }
            catch (Exception e)
            {
                // The dialog wraps the caught exception's inner exception in a new exception.
                ExceptionReporter.Instance.ShowErrorDialog(new Exception(StringCache.GetString536(), e.InnerException));
            }

            try
            {
                RemoteHelper.Init(ConstructType.Headed);

                // Passed by reference so the move step can supply an authorization, which the
                // service installer then reuses.
                Authorization authorization = null;

                // A true result means the bundle was relocated: the old copy updates and installs
                // the service if needed, removes its bundle, starts the moved copy and quits
                // before any other setup.
                if (MoveToApplicationsIfNeeded(ref authorization))
                {
                    // The service is reinstalled only when its plist already exists, and only
                    // after the update step has run.
                    if (DaemonInstaller.IsPlistInstalled)
                    {
                        await RunAutoUpdateAsync();

                        await DaemonInstaller.InstallServiceAsync(authorization);
                    }

                    LetsMove.DeleteOrTrash(NSBundle.MainBundle.BundlePath);

                    LetsMove.Relaunch(DaemonInstaller.AppNameProvider.Invoke());

                    QuitApplication();

                    return null;
                }

                EnsureDefaultRoleHandler();
                BeginActivityIfNeeded();

                // Checked before updates, license and command registration, so a quitting instance
                // registers no commands.
                if (await LaunchCheck.ShouldQuitAsync())
                {
                    QuitApplication();
                    return null;
                }

                // Returns without quitting the app.
                if (HandleFrozenException())
                    return null;

                await RunAutoUpdateAsync();

                RebuildServerList();

                // Initialized before license application and command registration, with
                // main-thread posting and the frozen-exception presenter as its two callbacks.
                MainThreadDispatcher.Initialize(BeginInvokeOnMainThread, FrozenExceptionPresenter.Present);
                LicenseService.SetSummaryCollector(new SummaryCollector(CreateCollectorAsync));

                await ApplyLicenseAsync(CurrentLicense);

                LoadSettings();

                // Each command wraps one handler on this class, so remote requests reach these
                // methods.
                PingServer.RegisterCommand(new WindowCommand(RaiseStatusUpdate));
                PingServer.RegisterCommand(new ShowSummaryCommand(ShowSummaryAsync));
                PingServer.RegisterCommand(new ShowTraceCommand(OpenTraceWindowAsync));
                PingServer.RegisterCommand(new ExportCommand(HandleExportCommand));
                PingServer.RegisterCommand(new RefreshCommand(HandleRefreshCommand));
                PingServer.RegisterCommand(new ClearCommand(HandleClearCommand));
                PingServer.RegisterCommand(new CloseCommand(HandleCloseCommand));
                PingServer.RegisterCommand(new ToggleCommand(HandleToggleCommand));

                // Fetched once here and handed to the HostStatListViewModel built below.
                var statDefs = PingServer.GetAllHostStatDefs();

                var magnetoEnabled = await PingServer.IsMagnetoEnabledAsync();
                EnableMagnetoMenu(magnetoEnabled);
                // The connection state is read and applied only when this flag is set. Otherwise
                // only the menu's enabled state changes.
                if (AgentEnabledFlag)
                {
                    var mcinfo = await PingServer.GetMagnetoConnectionInfo();
                    OnMagnetoConnectionStateChanged(mcinfo.ConnectionState);
                }

                var sentinelEnabled = await PingServer.IsSentinelEnabledAsync();
                EnableSentinelMenu(sentinelEnabled);
                if (IsMagnetoEnabled)
                {
                    var scinfo = await PingServer.GetSentinelConnectionInfo();
                    OnSentinelConnectionStateChanged(scinfo.ConnectionState);
                }

                // Both grid models take the license edition after ApplyLicenseAsync has run.
                HostStatList = new HostStatListViewModel(statDefs);
                TraceGridModel = GridFactory.Create(GridType.Trace, CurrentLicense.Edition, AgentEnabledFlag, PrimaryHolder2);
                SummaryGridModel = GridFactory.Create(GridType.Summary, CurrentLicense.Edition, AgentEnabledFlag, PrimaryHolder2);

                // A URL request already pending during launch is handled here, after the grids and
                // most commands exist.
                if (UrlEventHandler.GetCurrentRequest() != null && Instance != null)
                {
                    await Instance.HandleUrlRequest(UrlEventHandler.GetCurrentRequest());
                }

                // Registered only after any pending URL request has been handled, unlike the other
                // commands.
                PingServer.RegisterCommand(new ResetCommand(HandleResetCommand));

                StatusBarController.Initialize();
                GraphStyles.Initialize();

                // Waits for Worker if one is set. A null Worker is replaced by an already
                // completed task, so the await never fails on null.
                await (Worker ?? Task.FromResult(0));

                // Runs late, after menus and grids are built. A true result quits the app.
                if (await CheckExistingInstance())
                {
                    QuitApplication();
                    return null;
                }

                await RunBackgroundTasksAsync();

                // Failures here are reported with the first argument true and do not end the
                // launch, unlike errors caught by the outer block.
                try
                {
                    await RemoteDataLoader.LoadAsync(Platform2, false);
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Instance.ShowException(ex, true, null, null, null);
                }
            }
            catch (Exception ex)
            {
                // The completion source goes to the reporter and is awaited, so the quit waits
                // until the reporter completes it.
                var completion = new TaskCompletionSource<bool>();
                ExceptionReporter.Instance.ShowException(ex, false, null, completion, null);
                await completion.Task;
                QuitApplication();
            }

            LaunchFinished = true;

            return null;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so exceptions are caught here and
        /// shown. It re-reads both feature states, updates the menus and then posts the license
        /// dialog check to the main thread.
        /// </summary>
        async void RefreshFeatureMenus()
        {
            try
            {
                var magnetoEnabled = await PingServer.IsMagnetoEnabledAsync();
                EnableMagnetoMenu(magnetoEnabled);

                var sentinelEnabled = await PingServer.IsSentinelEnabledAsync();
                EnableSentinelMenu(sentinelEnabled);

                BeginInvokeOnMainThread(ShowLicenseDialogIfNeeded);
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        #endregion

        #region Alerts

        /// <summary>
        /// Shows one offline warning sheet at a time. While IsCloudPending is true, later messages
        /// are appended to the open sheet's text. For example, notices A then B give one sheet
        /// reading A, then the separator string, then B.
        /// </summary>
        sealed class AlertSheetHelper
        {
            public AppDelegate owner;
            public ISentinelOfflineNotificationArgs notificationArgs;

            internal void ShowAlert()
            {
                if (!owner.IsCloudPending)
                {
                    owner.FrozenAlert = new NSAlert();
                    owner.FrozenAlert.MessageText = notificationArgs.Message;
                    owner.FrozenAlert.AlertStyle = NSAlertStyle.Warning;
                    owner.IsCloudPending = true;
                    // The sheet is begun with no window. Its dismissal callback clears
                    // IsCloudPending, so the next notice opens a fresh sheet.
                    owner.FrozenAlert.BeginSheet(null, OnAlertDismissed);
                    return;
                }

                // Relies on FrozenAlert being the alert created above, since pending is only set
                // true together with it.
                owner.FrozenAlert.MessageText = owner.FrozenAlert.MessageText + StringCache.GetString324() + notificationArgs.Message;
            }

            internal void OnAlertDismissed()
            {
                owner.IsCloudPending = false;
            }
        }

        /// <summary>
        /// Holds everything the session-refused prompt needs, so it can run later as a
        /// parameterless callback.
        /// </summary>
        sealed class SessionRefusedHandler
        {
            public AppDelegate owner;
            public ISessionRefusedArgs sessionRefusedArgs;
            public List<AlertChoice<int>> choices;

            /// <summary>
            /// IsSessionRefused stays true while the modal alert is up. Choice 0 opens the URL,
            /// choice 1 creates a default summary window, and any other index does nothing. If an
            /// exception is thrown, the flag is not reset.
            /// </summary>
            internal async void ShowSessionRefused()
            {
                try
                {
                    owner.IsSessionRefused = true;

                    // The message gets a trailing newline before it is shown.
                    switch (AlertPresenter.Show(StringCache.GetString033(), sessionRefusedArgs.Message + Environment.NewLine, NSAlertStyle.Warning, choices.ToArray()))
                    {
                        case 0:
                            owner.OpenUrl();
                            break;
                        case 1:
                            await CreateDefaultSummaryWindowAsync();
                            break;
                    }

                    owner.IsSessionRefused = false;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Instance.ShowErrorDialog(ex);
                }
            }
        }

        #endregion

        #region Delegates

        sealed partial class DelegateCache
        {
            /// <summary>
            /// A single shared instance whose methods hold no per-instance state.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();

            internal void LogError(object sender, Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }

            /// <summary>
            /// The generator defers building the text until NLog actually writes the trace entry.
            /// </summary>
            internal void TraceMessage(Message message)
            {
                var formatter = new TraceMessageFormatter();
                formatter.Message = message;
                Log2.Trace(new LogMessageGenerator(formatter.Describe));
            }

            internal void ShowFatalAlert()
            {
                // Quits as soon as the alert returns.
                AlertPresenter.Show(StringCache.GetString537(), NSAlertStyle.Warning);
                QuitApplication();
            }

            /// <summary>
            /// Matches a running app with the same bundle identifier but a different process id, so
            /// the current process never matches itself.
            /// </summary>
            internal bool IsOtherInstance(NSRunningApplication app)
            {
                return app.BundleIdentifier == NSBundle.MainBundle.BundleIdentifier && app.ProcessIdentifier != NSProcessInfo.ProcessInfo.ProcessIdentifier;
            }

            internal void ForceTerminateApp(NSRunningApplication app)
            {
                app.ForceTerminate();
            }

            internal void LogException(Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }

            internal void PresentWindow(TraceWindowController2 window)
            {
                window.PreventSleep();
            }

            internal void HideWindow(TraceWindowController2 window)
            {
                window.AllowSleep();
            }

            internal void ShowWindowContent(TraceWindowController2 window)
            {
                // Hides the capacity banner and passes zero for both counts.
                window.Window.ContentViewController.SetCapacityStatus(TraceWindows.TraceWindowController.BannerState.Hidden, 0, 0);
            }

            /// <summary>
            /// A registered window is closed and unregistered when no current summary matches it.
            /// </summary>
            internal void CloseStaleWindows()
            {
                var summaries = PingServer.GetAllSummaryDetails();

                foreach (var summaryWindow in RegisteredItemsOfIV)
                {
                    var matcher = new SummaryMatchClosure();
                    matcher.view = summaryWindow;

                    if (!summaries.Any(matcher.MatchesSummary))
                    {
                        RegisteredItems.Remove((TraceWindowController2)matcher.view);
                        matcher.view.Close();
                    }
                }
            }

            internal ConfigurationSelection CreateSettings(IBaseConfiguration configuration)
            {
                var selection = new ConfigurationSelection();
                selection.Id = configuration.ID;
                // A null configuration name becomes an empty string, while the id is copied as is.
                selection.Name = configuration.Name ?? string.Empty;
                return selection;
            }

            internal bool IsTraceDetailsSet(TraceWindowDetails details)
            {
                return details != null;
            }

            internal bool IsSummaryDetailsSet(SummaryWindowDetails details)
            {
                return details != null;
            }

            internal bool HasSessionId(ICollectorSessionData sessionData)
            {
                // Sessions without an id fail this check.
                return sessionData.SessionID != null;
            }

            internal TraceWindowDetails GetTraceDetails(GraphWidgets.TraceWindowController controller)
            {
                return controller.GetSummaryView();
            }

            internal bool IsTraceDetailsPresent(TraceWindowDetails details)
            {
                return details != null;
            }

            internal SummaryWindowDetails GetSummaryDetails(ISummaryWindow summaryWindow)
            {
                return summaryWindow.GetTitlebarAccessory();
            }

            internal bool IsSummaryDetailsPresent(SummaryWindowDetails details)
            {
                return details != null;
            }

            internal bool IsSummaryWindowKey(ISummaryWindow summaryWindow)
            {
                return summaryWindow.Window.IsKeyWindow;
            }

            internal bool IsTraceWindowKey(GraphWidgets.TraceWindowController controller)
            {
                return controller.Window.IsKeyWindow;
            }

            internal bool IsMainWindow(TraceWindowController2 window)
            {
                return window.Window == NSApplication.SharedApplication.MainWindow;
            }

            internal bool IsTraceWindowIdle(GraphWidgets.TraceWindowController controller)
            {
                // A controller counts as idle when its view model is not busy.
                return !controller.ViewModel.IsBusy;
            }

            internal TraceWindow GetWindow(TraceWindowController2 window)
            {
                return window.Window;
            }

            internal bool IsMainWindowHandle(TraceWindow window)
            {
                return window.IsMainWindow;
            }

            internal bool IsSummaryWindowBusy(ISummaryWindow summaryWindow)
            {
                return summaryWindow.ViewModel.IsBusy;
            }

            /// <summary>
            /// Each error is reported separately, with the same true flag used for the remote data
            /// errors that do not end the launch.
            /// </summary>
            internal void ReportErrorList(StartupError[] errors)
            {
                foreach (var error in errors)
                {
                    ExceptionReporter.Instance.ShowException(error, true, null, null, null);
                }
            }

            internal bool IsAllTargets(ISummaryDetails summary)
            {
                return summary.IsAllTargets;
            }
        }

        #endregion
    }
}
