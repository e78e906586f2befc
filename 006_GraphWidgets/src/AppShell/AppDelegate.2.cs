/*
 * Application-level glue for a macOS app delegate: it keeps static lists of server entries,
 * sentinel options and open windows, and answers reopen, open-file, activation and termination
 * callbacks. Window state is gathered into a layout and saved per running squad before quitting or
 * relaunching. QuitApplication sets a flag first, so the ApplicationShouldTerminate call that
 * Terminate triggers returns Now instead of saving and disposing again. Dock icon visibility,
 * window placement, settings load/save and quit/save confirmation alerts are also handled here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.StringTables;
using AppKit;
using CoreGraphics;
using CoreServices;
using Foundation;
using GraphWidgets;
using HubServer;
using IxdaRex.Mac;
using Remoting;
using Security;
using TraceWindows;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.ViewModel;
using TraceWindowController = GraphWidgets.TraceWindowController;

namespace AppShell {
	public partial class AppDelegate : NSApplicationDelegate {
		#region Fields

		static string BundleVersion = NSBundle.MainBundle.InfoDictionary[new NSString (StringCache.R ())].ToString ();

		/// <summary>
		/// Pseudo-entries with fixed IDs -1 and -2 and an empty UniqueID, always reported online,
		/// so they can sit beside real sentinels in a combo box.
		/// </summary>
		public static ClientSentinelInfo LocalMachineSentinel = new ClientSentinelInfo () {
			Name = LocalizationResources.Strings.SentinelComboBoxLocalMachineOption,
			ID = -1,
			IsOnline = true,
			UniqueID = string.Empty
		};

		public static ClientSentinelInfo NewSentinelOption = new ClientSentinelInfo () {
			Name = LocalizationResources.Strings.SentinelComboBoxCreateANewOption,
			ID = -2,
			IsOnline = true,
			UniqueID = string.Empty
		};

		static List<TraceWindowController2> openWindows = new List<TraceWindowController2> ();

		public static readonly List<Hu> ServerList = new List<Hu> ();

		public static readonly List<IClientSentinelInfo> ClientSentinels = new List<IClientSentinelInfo> ();

		/// <summary>
		/// Set only by QuitApplication, just before Terminate; ApplicationShouldTerminate checks it
		/// to answer Now on the second pass.
		/// </summary>
		static bool isTerminating = false;

		static LicenseStatusMode licenseStatus = default (LicenseStatusMode);

		#endregion Fields

		#region Methods

		/// <summary>
		/// Configurations are projected into a new list before ServerList is cleared, so if reading
		/// them throws, the existing entries are left in place. Disabled configurations keep their
		/// name with a localized suffix appended, and every entry starts offline.
		/// </summary>
		void RebuildServerList () {
			var serversList = ((IPingServerSettings)B ()).GetConfigurations ().Select (a => new Hu () {
				Name = a.Name + (a.IsEnabled ? "" : LocalizationResources.Strings.SentinelComboBoxDisabledOption),
				IsOnline = false,
				ID = a.ID,
				UniqueID = a.UniqueID,
				Model = a
			}).ToList ();

			ServerList.Clear ();
			ServerList.AddRange (serversList);
		}

		/// <summary>
		/// Used as a callback where an exception must not escape; the failure is shown in an error
		/// dialog instead.
		/// </summary>
		static void SaveWindowStateSafely () {
			try {
				SaveWindowState ();
			} catch (Exception ex) {
				ExceptionReporter.Instance.ShowErrorDialog (ex);
			}
		}

		public static void CloseAllWindows () {
			BetterModalController.CloseAll ();

			// The loop ends only when nothing is left, so a window that survives Close would spin
			// forever; the Contains check turns that case into an exception naming the window's
			// type.
			while (F ().Any ()) {
				var window = F ().FirstOrDefault ();

				if (window != null) {
					window.Close ();

					if (F ().Contains (window)) {
						throw new Exception (StringCache.n () + window.GetType ());
					}
				}
			}
		}

		public static void ShowAllWindows () {
			SetDockIconVisible (false);
			NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);

			List<TraceWindowController2> windows = F ();

			foreach (var window in windows) {
				window.Window.MakeKeyAndOrderFront (A ());
			}
		}

		public static void HideApplication () {
			NSApplication.SharedApplication.Hide (A ());
		}

		public static void HideOtherApplications () {
			NSApplication.SharedApplication.HideOtherApplications (A ());
		}

		public static void ToggleDockIconVisibility () {
			SetDockIconVisible (!IsDockIconShown ());
		}

		public static bool IsDockIconShown () {
			return NSApplication.SharedApplication.ActivationPolicy == NSApplicationActivationPolicy.Prohibited;
		}

		/// <summary>
		/// A change is made only when the requested value differs from the current state; after the
		/// policy flips, windows are brought forward when the new state reports false.
		/// </summary>
		public static void SetDockIconVisible (bool value) {
			if (IsDockIconShown () != value) {
				NSApplication.SharedApplication.ActivationPolicy = IsDockIconShown () ? NSApplicationActivationPolicy.Regular : NSApplicationActivationPolicy.Prohibited;

				if (!IsDockIconShown ()) {
					ShowAllWindows ();
				}
			}
		}

		public static NSImage LoadImageResource (string name) {
			return new NSImage (NSBundle.MainBundle.PathForResource (name, StringCache.O (), StringCache.o ()));
		}

		/// <summary>
		/// Saving and disposing sit in separate try blocks, so a failed save still lets disposal
		/// run, and QuitApplication is reached whether either step fails.
		/// </summary>
		public static void PrepareForExit () {
			try {
				SaveWindowState ();

				foreach (var window in F ()) {
					window.Window.Delegate.b (SaveWindowStateSafely);
				}
			} catch (Exception ex) {
				ExceptionReporter.Instance.ShowException (ex, true, null, null, null);
			}

			try {
				((IDisposable)B ()).Dispose ();
			} catch (Exception ex) {
				ExceptionReporter.Instance.ShowException (ex, true, null, null, null);
			}

			QuitApplication ();
		}

		/// <summary>
		/// Calls from other threads are re-posted to the main thread and return at once. A
		/// cancelled save is ignored and other save errors are only logged, so the relaunch always
		/// goes ahead.
		/// </summary>
		public static void RelaunchApplication () {
			if (!NSThread.IsMain) {
				A ().BeginInvokeOnMainThread (RelaunchApplication);
				return;
			}

			try {
				SaveWindowState ();
			} catch (OperationCanceledException) {
			} catch (Exception ex) {
				ExceptionReporter.Instance.ReportSilently (ex);
			}

			CloseAllWindows ();
			LetsMove.Relaunch (DaemonInstaller.AppNameProvider.Invoke ());
			QuitApplication ();
		}

		public static void QuitApplication () {
			isTerminating = true;
			NSApplication.SharedApplication.Terminate (A ());
		}

		/// <summary>
		/// Returns true only when the bundle was actually moved; every other MoveResult gives
		/// false.
		/// </summary>
		public static bool MoveToApplicationsIfNeeded (ref Authorization authorization) {
			LetsMove.OnlyUseLocalAppsIfPreviouslyInstalled = true;
			LetsMove.UseBundleNameForDestination = true;

			var moveResult = LetsMove.MoveToApplicationsFolderIfNecessary (ref authorization, false, false, false);

			return moveResult == LetsMove.MoveResult.Moved;
		}

		/// <summary>
		/// Writes the role handler only when it differs from this bundle's identifier, avoiding a
		/// redundant Launch Services update on each call.
		/// </summary>
		void EnsureDefaultRoleHandler () {
			string handler = LaunchServices.GetDefaultRoleHandlerForContentType (StringCache.P (), LSRoles.All);

			if (handler != NSBundle.MainBundle.BundleIdentifier) {
				LaunchServices.SetDefaultRoleHandlerForContentType (StringCache.P (), NSBundle.MainBundle.BundleIdentifier, LSRoles.All);
			}
		}

		/// <summary>
		/// Starts an activity only when none is stored, so repeated calls keep a single activity,
		/// which WillTerminate ends.
		/// </summary>
		void BeginActivityIfNeeded () {
			if (I () == null) {
				A (NSProcessInfo.ProcessInfo.BeginActivity (NSActivityOptions.UserInitiated | NSActivityOptions.LatencyCritical, StringCache.p ()));
			}
		}

		void NoOp () {
		}

		/// <summary>
		/// Nothing is written when there is no running squad or when the layout holds no trace or
		/// summary windows, so an empty layout never replaces a saved one.
		/// </summary>
		public static void SaveWindowState () {
			if (B () == null || F ().Count == 0) {
				return;
			}

			ISquad squad = B ().GetRunningSquad ();
			WindowStatesLayout layout = BuildWindowStatesLayout ();

			if (squad != null) {
				if (layout.SummaryWindows.Any () || layout.TraceWindows.Any ()) {
					WorkspaceLayoutStore.SaveWindowLayout (squad, layout);
				}
			}
		}

		public static WindowStatesLayout BuildWindowStatesLayout () {
			var layout = new WindowStatesLayout ();

			// Windows whose GetWindowDetails returns null are dropped, so the arrays hold only
			// windows that produced details.
			layout.TraceWindows = f ().Select (w => w.GetWindowDetails ()).Where (d => d != null).ToArray ();
			layout.SummaryWindows = G ().Select (w => w.GetWindowDetails ()).Where (d => d != null).ToArray ();

			return layout;
		}

		/// <summary>
		/// Each side must be strictly greater than 200 to survive: a width of 200 or 150 becomes
		/// DefaultWindowWidth, while 201 is kept; each side is checked on its own.
		/// </summary>
		public static SeldevelRect ClampRectToMinimumSize (SeldevelRect rect) {
			rect.Width = rect.Width > 200f ? rect.Width : DefaultWindowWidth;
			rect.Height = rect.Height > 200f ? rect.Height : DefaultWindowHeight;

			return rect;
		}

		/// <summary>
		/// The default size is capped by the main screen's visible frame, then centred in it. For
		/// example, with a 1000-wide visible frame starting at X 0 and a larger default width, the
		/// width becomes 1000 and X becomes 0 + (1000 − 1000) / 2 = 0.
		/// </summary>
		public static CGRect GetDefaultWindowFrame () {
			CGRect visibleFrame = NSScreen.MainScreen.VisibleFrame;
			float width = DefaultWindowWidth;
			float height = DefaultWindowHeight;

			var size = new CGSize (NMath.Min (width, visibleFrame.Width), NMath.Min (height, visibleFrame.Height));
			var origin = new CGPoint (visibleFrame.X + (visibleFrame.Width - size.Width) / 2, visibleFrame.Y + (visibleFrame.Height - size.Height) / 2);

			return new CGRect (origin, size);
		}

		/// <summary>
		/// Sources are tried in order: the key trace window, then the key summary window, and only
		/// if no summary window is key, the key ping window. An empty string from an earlier source
		/// also falls through to the next one.
		/// </summary>
		public static string GetSelectedSummaryText () {
			string text = string.Empty;

			TraceWindowController traceWindow = FindTraceWindow (false);

			if (traceWindow != null) {
				text = ((TraceWindowController2)traceWindow).GetControlPanel ().E ().A ((int)((TraceWindowController2)traceWindow).GetControlPanel ().E ().SelectedIndex);
			}

			if (string.IsNullOrEmpty (text)) {
				ISummaryWindow summaryWindow = FindSummaryWindow ();

				if (summaryWindow != null) {
					text = ((TraceWindowController2)summaryWindow).GetControlPanel ().E ().A ((int)((TraceWindowController2)summaryWindow).GetControlPanel ().E ().SelectedIndex);
				} else {
					TraceWindowController2 pingWindow = FindPingWindow ();

					if (pingWindow != null) {
						text = pingWindow.GetControlPanel ().E ().A ((int)pingWindow.GetControlPanel ().E ().SelectedIndex);
					}
				}
			}

			return text;
		}

		public static ISummaryWindow FindSummaryWindow () {
			return G ().FirstOrDefault (w => w.Window.IsKeyWindow);
		}

		/// <summary>
		/// With requireActive set, a key window whose view model reports inactive yields null
		/// rather than the window.
		/// </summary>
		public static TraceWindowController FindTraceWindow (bool requireActive = false) {
			TraceWindowController window = f ().FirstOrDefault (w => w.Window.IsKeyWindow);

			if (window != null) {
				if (!requireActive || window.ViewModel.IsActive ()) {
					return window;
				}
			}

			return null;
		}

		public static TraceWindowController2 FindPingWindow () {
			return F ().FirstOrDefault (w => w.Window.IsKeyWindow);
		}

		public static void ReportError (object sender) {
			Hr.A (null);
		}

		static void PositionWindowCascade (NSWindow window) {
			if (F ().Count == 0) {
				window.SetFrame (GetDefaultWindowFrame (), true);
				return;
			}

			// Sorting by IsKeyWindow descending puts the key window first, so Last takes a non-key
			// window whenever one exists; the new window starts on that frame and WindowCascade
			// then offsets it.
			CGRect frame = F ().Select (w => w.GetMainWindow ()).OrderByDescending (w => w.IsKeyWindow).Last ().Frame;

			window.SetFrame (frame, true);
			WindowCascade.PlaceWindow (window);
		}

		static void RemoveWindow (TraceWindowController2 window) {
			F ().Remove (window);
		}

		void LoadSettings () {
			A (new PlatformSettings ());

			// The parse-error handler is attached before Load, so problems in the file are written
			// to the console instead of stopping startup.
			settingsFile = new SettingsFile (DirectoryLocator.d (), SettingsFile.DefaultFileName, new SerializableSettings[] { h () });
			settingsFile.ParsingExceptionsOccured += exceptions => {
				foreach (var item in exceptions) {
					Console.WriteLine (item);
				}
			};
			settingsFile.Load ();
		}

		public static void SaveSettings () {
			try {
				settingsFile.Save ();
			} catch (Exception ex) {
				ExceptionReporter.Instance.ShowErrorDialog (ex);
			}
		}

		/// <summary>
		/// Always returns true. Only when no windows are visible does it act: with IsProMode true
		/// and an SQL summary present it opens that summary window on the main thread, otherwise it
		/// creates a trace window on the thread pool.
		/// </summary>
		public override bool ApplicationShouldHandleReopen (NSApplication sender, bool hasVisibleWindows) {
			var result = true;

			if (i () && (!hasVisibleWindows)) {
				if (D ().IsProMode ()) {
					var sqlSummary = B ().GetAllSummaryDetails ().FirstOrDefault (a => a.Type == SummaryDetails2.Type_Sql);
					var uID = sqlSummary?.UniqueID;

					if (uID != null) {
						BeginInvokeOnMainThread (async () => {
							try {
								await OpenSummaryWindowAsync (uID);
							} catch (Exception ex) {
								ExceptionReporter.Instance.ReportSilently (ex);
							}
						});

						return result;
					}
				}

				Task.Run (async () => {
					await CreateTraceWindowAsync ();
				});
			}

			return result;
		}

		public override void WillResignActive (NSNotification notification) {
			ResignActiveHandler?.Invoke ();
		}

		public override void WillBecomeActive (NSNotification notification) {
			BecomeActiveHandler?.Invoke ();
		}

		/// <summary>
		/// The file is queued behind pendingOpenFile and handled only if that task ran to
		/// completion; if it faults or is cancelled, the file is dropped, though true is returned
		/// at once.
		/// </summary>
		public override bool OpenFile (NSApplication sender, string filename) {
			pendingOpenFile.Task.ContinueWith (t => {
				HandleOpenedFileAsync (filename);
			}, TaskContinuationOptions.OnlyOnRanToCompletion);

			return true;
		}

		public override void WillTerminate (NSNotification notification) {
			try {
				if (I () != null) {
					// Errors while ending the activity are swallowed so that the termination
					// handlers below still run.
					NSProcessInfo.ProcessInfo.EndActivity (I ());
				}
			} catch {
			}

			global::C.Cv.a ();
			TerminateHandler?.Invoke ();
		}

		/// <summary>
		/// When windows are open, the state is saved and disposed here, and Later is returned.
		/// QuitApplication then calls Terminate again, and the second call sees isTerminating and
		/// returns Now.
		/// </summary>
		public override NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication sender) {
			if (isTerminating) {
				return NSApplicationTerminateReply.Now;
			}

			if (!string.IsNullOrEmpty (CommandLineOptions.Instance.HandleFrozenException)) {
				return NSApplicationTerminateReply.Now;
			}

			try {
				if (J ()) {
					Task.Run (async () => {
						await RunBackgroundTasksAsync ();
					});
				}
			} catch (Exception ex) {
				ExceptionReporter.Instance.ReportSilently (ex);
			}

			if (F ().Any ()) {
				SaveWindowState ();

				((IDisposable)B ()).Dispose ();

				QuitApplication ();

				return NSApplicationTerminateReply.Later;
			}

			return NSApplicationTerminateReply.Now;
		}

		public override bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender) {
			return !string.IsNullOrEmpty (CommandLineOptions.Instance.HandleFrozenException);
		}

		public List<IClientSentinelInfo> GetClientSentinels () {
			return ClientSentinels;
		}

		public IClientSentinelInfo FindSentinelByName (string name) {
			return ClientSentinels.FirstOrDefault (s => s.Name == name);
		}

		public IClientSentinelInfo FindSentinelById (long id) {
			return ClientSentinels.FirstOrDefault (s => s.ID == id);
		}

		/// <summary>
		/// The first choice maps to true; the second choice or any other result of the alert, such
		/// as a dismissal, gives false.
		/// </summary>
		public bool ConfirmQuit () {
			var choices = new List<AlertChoice<int>> ();
			choices.Add (AlertChoice<int>.A (StringCache.Q (), 0));
			choices.Add (AlertChoice<int>.A (StringCache.K (), 1));

			switch (AlertPresenter.A<int> (StringCache.q (), global::D.DefaultSettings.A.adw + Environment.NewLine, NSAlertStyle.Warning, choices.ToArray ())) {
			case 0:
				return true;
			case 1:
				return false;
			default:
				return false;
			}
		}

		public bool ConfirmSave () {
			var choices = new List<AlertChoice<int>> ();
			choices.Add (AlertChoice<int>.A (StringCache.Q (), 0));
			choices.Add (AlertChoice<int>.A (StringCache.K (), 1));

			switch (AlertPresenter.A<int> (StringCache.q (), global::D.DefaultSettings.A.adX + Environment.NewLine, NSAlertStyle.Warning, choices.ToArray ())) {
			case 0:
				return true;
			case 1:
				return false;
			default:
				return false;
			}
		}

		public bool ConfirmMessage (string message) {
			var choices = new List<AlertChoice<int>> ();
			choices.Add (AlertChoice<int>.A (StringCache.Q (), 0));
			choices.Add (AlertChoice<int>.A (StringCache.K (), 1));

			switch (AlertPresenter.A<int> (StringCache.q (), global::D.DefaultSettings.A.adx + message + Environment.NewLine, NSAlertStyle.Warning, choices.ToArray ())) {
			case 0:
				return true;
			case 1:
				return false;
			default:
				return false;
			}
		}

		/// <summary>
		/// The server list is rebuilt before each window reloads, so reloaded windows see the fresh
		/// entries, and each control panel is marked for layout.
		/// </summary>
		void InitializeApplication () {
			t ();
			RebuildServerList ();

			foreach (var window in F ()) {
				window.Reload ();
				window.GetControlPanel ().A ().NeedsLayout = true;
			}

			IN.a ().i ();
			StatusBarController.Refresh ();
		}

		#endregion Methods

		/// <summary>
		/// Pairs a TCP connection with an async callback that reconnects it, so both can be passed
		/// around as one object.
		/// </summary>
		public class ConnectionContext {
			BasicTcpClient connection;
			Func<Task> reconnect;

			public BasicTcpClient Connection {
				get { return connection; }
				set { connection = value; }
			}

			public Func<Task> Reconnect {
				get { return reconnect; }
				set { reconnect = value; }
			}
		}
	}
}
