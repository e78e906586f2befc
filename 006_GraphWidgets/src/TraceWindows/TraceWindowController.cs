/*
 * Builds and manages the content of one trace window: a trace grid, a time graph that appears only
 * while the host service has entries, an optional user alert panel on the right, and status bars
 * at the bottom for maintenance/license and cloud-connect capacity messages. LoadView must run
 * before any other member that touches View, because it creates the split views the rest of the
 * code resizes and fills. Grid selection and row-count events update the graphed sessions and the
 * alert rows. The time graph's alert and comment callbacks drive time graph visibility and comment
 * updates; a comment update may first require an entity import with a progress dialog. Bar clicks
 * hide the same bar in every open trace window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Seldevel.Model;
using Seldevel.Licensing;
using Seldevel.Settings;
using Seldevel.Controller;
using IxdaRex.Mac;
using MagHubShared;
using AppShell;
using Callbacks;
using HubServer;
using GraphWidgets;
using App.StringTables;
using a;
using c;

namespace TraceWindows
{
	/// <summary>
	/// Hosts the trace grid and the time graph of a trace window, together with the user alert panel
	/// and the maintenance and cloud connect status bars.
	/// </summary>
	public partial class TraceWindowController : NSViewController
	{
		/// <summary>
		/// Passed to SetCapacityStatus; Hidden switches from the capacity view to the license
		/// status view.
		/// </summary>
		public enum BannerState : int
		{
			Hidden = 0,
			Shown = 1
		}

		/// <summary>
		/// Width in points of the user alert panel; also used by SplitViewDelegate to stop the
		/// divider from squeezing that panel.
		/// </summary>
		private const int UserAlertWidth = 365;

		private TraceGridController traceGrid;
		/// <summary>
		/// Invoked only when the time graph is actually added or removed in UserAlertsChanged, not
		/// on every alert change.
		/// </summary>
		public Action UserAlertVisibilityChanged;
		private TimeGraphController2 timeGraph;
		private UserAlertController userAlert;
		/// <summary>
		/// Passed to the user alert controller; only GridType.Main gets the time slider when a
		/// status bar is toggled.
		/// </summary>
		private Seldevel.Model.GridType gridType;
		protected readonly DisplaySettings displaySettings;
		private HostService hostService;

		/// <summary>
		/// Casts the base view, so it throws if LoadView has not installed a
		/// BaseTraceWindowContentView.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public new BaseTraceWindowContentView View {
			get { return (BaseTraceWindowContentView)base.View; }
			set { base.View = value; }
		}

		public TraceGridController TraceGrid { get => traceGrid; private set => traceGrid = value; }

		public TimeGraphController2 TimeGraph { get => timeGraph; private set => timeGraph = value; }

		public UserAlertController UserAlert { get => userAlert; private set => userAlert = value; }

		public TraceWindowController(Seldevel.Model.GridType gridType, DisplaySettings displaySettings, ColumnSet columns, ColumnSet defaultColumns, HostService hostService)
		{
			this.displaySettings = displaySettings;
			this.gridType = gridType;
			this.hostService = hostService;
			// The grid and the graph are created here, but their views are only placed into the
			// window by LoadView.
			this.TraceGrid = new TraceGridController(gridType, displaySettings, columns, defaultColumns, hostService);
			this.TimeGraph = new TimeGraphController2(hostService, displaySettings);
			TimeGraph.SetCommentHandler(ExecuteCommentAction);
			TimeGraph.SetAlertsChangedHandler(UserAlertsChanged);
		}

		/// <summary>
		/// The time graph is shown exactly when the host service has at least one entry; nothing
		/// happens when visibility already matches that rule.
		/// </summary>
		private void UserAlertsChanged(AlertsChangedEventArgs args)
		{
			if ((hostService.Count() > 0) != IsTimeGraphVisible())
			{
				SetTimeGraphVisible((hostService.Count() > 0));
				UserAlertVisibilityChanged?.Invoke();
			}
		}

		public override void LoadView()
		{
			View = new BaseTraceWindowContentView();
			View.TraceGrid = this.TraceGrid.View;
			View.TimeGraphHolder = this.TimeGraph.View;
			View.TimeGraphScrollView = this.TimeGraph.GetScrollView();
			// Seeds the saved splitter size so the first SetTimeGraphVisible(true) restores a
			// sensible size, since the time graph is not added to the split view here.
			View.HiddenTimeGraphSplitterSize = View.TimeGraphSplitterSize;

			// any time a selection of rows is made, this selection will be passed in to the callback below,
			// SelectionChanged(), so we can appropriately update the TimeGraph to reflect the new user selection.
			TraceGrid.View.TableView.RowSelectionChanged += SelectionChanged;
			// A changed row count can change which rows the alert panel lists, so the panel is
			// refreshed.
			TraceGrid.View.TableView.RowCountChanged += RowCountChangedAction;

			// add alert table and main grid split view to user alert split view
			View.UserAlertSplitView = new UserAlertSplitView { 
				DividerStyle = NSSplitViewDividerStyle.PaneSplitter,
				IsVertical = true
			};
			// Keeps the alert panel at its fixed width and the main area at least 50 points wide.
			View.UserAlertSplitView.Delegate = new SplitViewDelegate();
			View.UserAlertSplitView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin | NSViewResizingMask.HeightSizable | NSViewResizingMask.MaxYMargin;
			View.UserAlertSplitView.SetFrameSize(View.Frame.Size);
			View.AddSubview(View.UserAlertSplitView);
			
			// Nesting is content view, then the user alert split view, then the main split view,
			// then the trace grid; the time graph scroll view is later added next to the grid by
			// SetTimeGraphVisible.
			View.SplitView = new MainGraphSplitView
			{
				DividerStyle = NSSplitViewDividerStyle.PaneSplitter
			};

			View.SplitView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin | NSViewResizingMask.HeightSizable | NSViewResizingMask.MaxYMargin;
			// The time graph lays out from its holder size, so it must relayout after the splitter
			// moves.
			View.SplitView.SplitterResized += MainSplitterSizeChanged;
			View.UserAlertSplitView.AddSubview(View.SplitView);  // add the split view to the visible user view 
			View.SplitView.AddSubview(View.TraceGrid);

			// Any license other than unrestricted starts by showing the license status bar instead
			// of capacity.
			if (AppDelegate.LicensedTo().Status != LicenseStatusMode.Licensed_Unrestricted)
				SetCapacityStatus(BannerState.Hidden);
		}

		private void MainSplitterSizeChanged(MainGraphSplitView obj)
		{
			TimeGraph.View.NeedsLayout = true;
		}

		/// <summary>
		/// Marks each graphed session as selected when a selected row shares its Coordinates; the
		/// cast to object makes this a reference comparison, not a value comparison.
		/// </summary>
		private void SelectionChanged(IEnumerable<TraceRow> selectedRows)
		{
			var graphedSessions = hostService.GetAlertTargetStyles();
			foreach (var graphedSession in graphedSessions)
            {
				if (selectedRows.Any())
				{
					if (selectedRows.Any(s => (object)s.Coordinates == graphedSession.Coordinates))
					{
						// With exactly one row selected, the time graph also jumps to that
						// session's time frame; with several rows selected only the flags change.
						if (selectedRows.Count() == 1)
						{
							TimeGraph.SetTimeFrame(graphedSession.Coordinates, graphedSession.TimeFrame);
						}
						graphedSession.Selected = true;
					}
					else
					{
						graphedSession.Selected = false;
					}
				}
				else
				{
					graphedSession.Selected = false;
				}
			}
			// An empty selection has already cleared every session flag above, and the alert rows
			// are left untouched.
			if (!selectedRows.Any())
			{
				return; // nothing selected..don't layout
			}
			UpdateUserAlertRows();

		}

		private void RowCountChangedAction()
		{
			UpdateUserAlertRows();
		}

		private void UpdateUserAlertRows()
		{
			// Does nothing while no alert panel is open.
			UserAlert?.UpdateRows(TraceGrid.View.TableView.GetTraceGraphRowsNonEmpty(), TraceGrid.View.TableView.GetSelectedRowsNonEmpty());
		}

		/// <summary>
		/// For an unrestricted license, the freeware banner is shown in every trace window and no
		/// panel is opened.
		/// </summary>
		public void ShowUserAlerts()
		{
			ILicense license = AppDelegate.LicensedTo();
			if (license != null && license.Status == LicenseStatusMode.Licensed_Unrestricted)
			{
				foreach (TraceWindowController2 window in AppDelegate.GetTraceWindows())
				{
					window.ShowFreeWareBanner(StringCache.FreewareBannerMessage());
				}
				return;
			}

			// An existing panel is torn down first so only one alert controller lives at a time.
			if (View.UserAlertView != null)
			{
				HideUserAlerts();
			}
			UserAlert = new UserAlertController(gridType);
			// Rows are given to the new controller before Initialize.
			UpdateUserAlertRows();
			UserAlert.Initialize();
			View.UserAlertView = UserAlert.View;
			View.UserAlertSplitView.AddSubview(View.UserAlertView);
			// Example: with a 1000-point-wide content view, the main split view gets 635 points
			// and the alert panel 365; the time slider then gets 595 by 30.
			View.SplitView.SetFrameSize(new CGSize(View.Frame.Size.Width - UserAlertWidth, View.Frame.Size.Height));
			View.UserAlertView.SetFrameSize(new CGSize(UserAlertWidth, View.Frame.Size.Height));
			View.TimeSliderView?.SetFrameSize(new CGSize(View.SplitView.Frame.Width - 40, 30));
		}

		/// <summary>
		/// Reverses ShowUserAlerts: the panel is removed and disposed, and the main split view
		/// takes the full content frame again.
		/// </summary>
		public void HideUserAlerts()
		{
			View.UserAlertView?.RemoveFromSuperview();
			View.UserAlertView?.SetActive(false);
			View.UserAlertView = null;
			View.SplitView.SetFrameSize(View.Frame.Size);
			UserAlert?.Dispose();
			UserAlert = null;
			View.TimeSliderView?.SetFrameSize(new CGSize(View.SplitView.Frame.Width - 40, 30));
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
		}

		/// <summary>
		/// Holds the objects one import needs so the progress callback and the cancel registration
		/// can reach them.
		/// </summary>
		private class ProgressState
        {
			public TraceWindowController owner;
			public ProgressDialog<bool> progressDialog;
			public AppKit.NSProgressIndicator progressIndicator;
			public IProgressInfo progressInfo;

			/// <summary>
			/// Progress may be raised off the main thread, so UI changes are marshalled; an empty
			/// status message keeps the previous text.
			/// </summary>
			public void OnProgressChanged(IProgressChangedEventArgs args)
			{
				owner.BeginInvokeOnMainThread(delegate
				{
					if (!string.IsNullOrEmpty(args.StatusMessage))
						progressDialog.Message = args.StatusMessage;

					// ProgressPercent maps directly onto the indicator's 0 to 100 range.
					progressIndicator.DoubleValue = (double)args.ProgressPercent;
				});
			}

			internal void CancelProgress()
			{
				progressInfo.Cancel();
			}
		}

		/// <summary>
		/// Runs the comment update on the thread pool; if the collector needs an import first, the
		/// import is run on the main thread and the whole action is retried after it finishes.
		/// </summary>
		private void ExecuteCommentAction(ICollector collector, IComment selectedItem, CommentAction action)
		{
			Task.Run(async () => {
				try
				{
					await collector.UpdateCommentAsync(selectedItem, action);
				} catch (RequiresImportToStartException)
                {
					BeginInvokeOnMainThread(async () => {
						try
						{
							await ImportEntitiesAsync(collector);
							// A retry that again asks for an import prompts the user again;
							// declining throws OperationCanceledException, which ends the retry
							// loop quietly.
							ExecuteCommentAction(collector, selectedItem, action);
						}
						catch (OperationCanceledException)
						{
						}
					});
                }
				catch (Exception e) { ExceptionReporter.Instance.ShowErrorDialog(e); }
			});
		}

		/// <summary>
		/// Asks the user to confirm, then persists the collector's entities while a cancelable
		/// progress dialog shows progress; declining throws OperationCanceledException.
		/// </summary>
		public async Task ImportEntitiesAsync(ICollector collector)
        {
			var progress = new ProgressState
			{
				owner = this
			};

			var cancellation = new CancellationTokenSource();
			bool confirmed = await AlertPresenter.ShowAlertAsync<bool>(View.Window, cancellation, AppKit.NSAlertStyle.Informational, StringCache.ImportEntitiesTitle(), StringCache.ImportEntitiesMessage(), new ActionButton<bool>[] {
				ActionButton<bool>.Create(StringCache.Import(), true),
				ActionButton<bool>.Create(StringCache.Cancel(), false)
			});
			if (!confirmed)
				throw new OperationCanceledException();

			// A 200 by 40 content view with a determinate indicator at 0 to 100 that
			// OnProgressChanged updates.
			var child = new NSView(new CGRect(0, 0, 200, 40));
			progress.progressIndicator = new NSProgressIndicator(new CGRect(10, 12, 180, 15))
			{
				Indeterminate = false,
                MinValue = 0.0d,
				MaxValue = 100.0d
			};
			child.AddSubview(progress.progressIndicator);

			progress.progressDialog = new ProgressDialog<bool>(View.Window, child, StringCache.ImportingEntities());

			// The progress info is created on the thread pool; its LoaderID ties the persist call
			// to the progress events.
			progress.progressInfo = await Task.Run(() => AppDelegate.PersistenceFactory().CreateProgressInfo());

			// Subscribed before the import starts so early progress reports are not lost.
			progress.progressInfo.ProgressChanged += progress.OnProgressChanged;

			var importTask = collector.PersistEntitiesAsync(progress.progressInfo.LoaderID);

			progress.progressDialog.ShowNotification(StringCache.Cancel(), true, Array.Empty<ActionButton<bool>>());

			var ct = progress.progressDialog.CancellationTokenSource.Token;

			// Cancelling the dialog forwards to the progress info, which ends the running import.
			ct.Register(progress.CancelProgress);

			await importTask;

			// Closes the dialog after a normal finish; a user cancel closes it through its own
			// button.
			progress.progressDialog.CloseOtherThanButtonClick();
		}


		#region display splitview

		/// <summary>
		/// The splitter should not go into the user alert view any wider than this.
		/// </summary>
		private class SplitViewDelegate : NSSplitViewDelegate
		{
			/// <summary>
			/// Example: a 1000-point-wide split view with a 1-point divider allows the divider up
			/// to 634.5.
			/// </summary>
			public override nfloat SetMaxCoordinateOfSubview(NSSplitView splitView, nfloat proposedMaximumPosition, nint dividerIndex)
			{
				return splitView.Bounds.Width - UserAlertWidth - splitView.DividerThickness / 2;
			}

			public override nfloat ConstrainSplitPosition(NSSplitView splitView, nfloat proposedPosition, nint dividerIndex)
			{
				// Keeps the left pane at least 50 points wide.
				return (nfloat)Math.Max(50, proposedPosition);
			}
			// during resize don't re-size the user alert view
			public override bool ShouldAdjustSize(NSSplitView splitView, NSView subview) => splitView.Subviews[0] == subview;
		}

		/// <summary>
		/// Hides the cloud connect bar and shows the license status, or shows how close the
		/// number of targets is to the target limit.
		/// </summary>
		public void SetCapacityStatus(BannerState state, int targetLimit = 0, int targetCount = 0)
		{
			// Hiding capacity always shows the license status path instead.
			if (state == BannerState.Hidden)
			{
				SetCloudConnectBarVisible(false);
				ShowLicenseStatus();
				return;
			}

			// A Shown request with a zero limit or zero count changes nothing.
			if (targetLimit > 0 && targetCount > 0)
			{
				SetMaintenanceBarVisible(false);
				ShowCapacity(targetLimit, targetCount);
			}
		}

		private void ShowCapacity(int targetLimit, int targetCount)
		{
			var cloudMessageText = StringCache.EmptyStr();
			var cloudLinkText = StringCache.CloudConnectStatusBarLink();
			// Example: 19 of 20 targets gives 0.95, so 95 percent reaches the 90 percent threshold
			// and the approaching-limit text is used.
			var divisionResult = double.Parse(targetCount.ToString()) / double.Parse(targetLimit.ToString());

			if (divisionResult * 100 >= 90)
			{
				cloudMessageText = ClientDisplayStringHelpers.ApproachingLimit(targetCount, targetLimit);
			}
			// Being at capacity overrides the approaching text; a limit of 1 uses its own string.
			if (targetCount == targetLimit)
			{
				cloudMessageText = ClientDisplayStringHelpers.RunningAtCapacity(targetLimit);

				if (targetLimit == 1)
				{
					cloudMessageText = StringCache.CloudConnectStatusBarTargetsLimitAtCapacity();
				}
			}
			if (!string.IsNullOrEmpty(cloudMessageText))
			{
				var currentDisplay = View?.CloudConnectStatusBar?.CloudConnectStatusLabel.Trim() ?? StringCache.EmptyStr();
				var currentLinkDisplay = View?.MaintenanceStatusBar?.MaintenanceStatusLabelLinkLabel.Trim() ?? StringCache.EmptyStr();
				// The bar is created and relabelled only when the text differs from what is shown,
				// so repeated calls with the same counts leave it alone.
				if (currentDisplay != cloudMessageText.Trim() || currentLinkDisplay != cloudLinkText.Trim())
				{
					SetCloudConnectBarVisible(true);
					View.CloudConnectStatusBar.SetCloudConnectStatusBarLabel(cloudMessageText);
					View.CloudConnectStatusBar.SetCloudConnectStatusBarLinkLabel(cloudLinkText);
				}
			}
			else
			{
				// Below 90 percent there is no message, so the bar is removed.
				SetCloudConnectBarVisible(false);
			}
		}

		/// <summary>
		/// Shows a subscription, credit card or maintenance message in the maintenance bar,
		/// falling back to the license status message.
		/// </summary>
		private void ShowLicenseStatus()
		{
			var cloudMessageText = StringCache.EmptyStr();
			var maintenanceMessage = StringCache.EmptyStr();
			// Enterprise subscriptions only produce messages for expired or deletion-pending
			// states; other states fall through to the general status message below.
			if (AppDelegate.LicensedTo().CloudConnectEnterpriseSubscription)
			{
				if (AppDelegate.LicensedTo().SubscriptionStatus == SubscriptionStatus.ExpiredDelPending)
				{
					maintenanceMessage = StringCache.CCESubDelMessageAlert();
					cloudMessageText = StringCache.CCESubDelMessageAlertWhy();
				}
				else if (AppDelegate.LicensedTo().SubscriptionStatus == SubscriptionStatus.Expired)
				{
					cloudMessageText = StringCache.CCESubExpiredMessageAlert();
					maintenanceMessage = StringCache.CCESubExpiredMessageAlertWhy();
				}
			}
			else 
			{
				// A card deletion date from seven days ago onward, including future dates,
				// triggers the card alert with that date.
				if (AppDelegate.LicensedTo().CardExpiryDelPending != null && AppDelegate.LicensedTo().CardExpiryDelPending > (DateTime.Now - TimeSpan.FromDays(7)))
				{
					cloudMessageText = StringCache.CreditCardAlert();

					maintenanceMessage = StringCache.CreditCardAlertWhy() + AppDelegate.LicensedTo().CardExpiryDelPending.Value.ToString(StringCache.DateFormatShortWithoutTime()) + StringCache.CreditCardAlertWhy2();
				}
				else
				{
					// A maintenance reminder appears only once the hide-until time has passed.
					if (AppDelegate.LicensedTo().HasMaintenanceReminder 
						&& AppDelegate.MessageTypes().HideMaintReminderTill <= DateTime.Now)
					{
						cloudMessageText = StringCache.ToRenewYourMaintenanceLicense();
						if (AppDelegate.LicensedTo().ActiveMaintenanceTo < DateTime.Now)
						{
							maintenanceMessage = StringCache.MaintenanceExpiredOn() + AppDelegate.LicensedTo().ActiveMaintenanceTo.ToString(StringCache.DateFormatShortWithoutTime());
						}
						else if ((AppDelegate.LicensedTo().ActiveMaintenanceTo - DateTime.Now).TotalDays < 21)
						{
							maintenanceMessage = StringCache.MaintenanceExpiresIn() + (AppDelegate.LicensedTo().ActiveMaintenanceTo - DateTime.Now).TotalDays.ToString(StringCache.AlertDaysFormat()) + StringCache.MaintenaceExpiresInConnect() + AppDelegate.LicensedTo().ActiveMaintenanceTo.ToString(StringCache.DateFormatShortWithoutTime());
						}
						else
						{
							maintenanceMessage = StringCache.EmptyStr();
						}
					}
					else
					{
						// The bar is removed here, but the fallback below can still show it again
						// with the license status message.
						SetMaintenanceBarVisible(false);
					}
				}
			}
			// Any path that produced no maintenance text falls back to the license status message
			// with the general subscription link.
			if (string.IsNullOrEmpty(maintenanceMessage))
			{
				maintenanceMessage = AppDelegate.LicensedTo().StatusMessage;
				cloudMessageText = StringCache.CCESubMessagesGeneralSubLink();
			}
			if (!string.IsNullOrEmpty(maintenanceMessage))
			{
				var currentDisplay = View?.MaintenanceStatusBar?.MaintenanceStatusLabel.Trim() ?? StringCache.EmptyStr();
				var currentLinkDisplay = View?.MaintenanceStatusBar.MaintenanceStatusLabelLinkLabel.Trim() ?? StringCache.EmptyStr();
				// As with capacity, the bar is only touched when either label would change.
				if (currentDisplay != maintenanceMessage.Trim() || currentLinkDisplay != cloudMessageText.Trim())
				{
					SetMaintenanceBarVisible(true);
					View.MaintenanceStatusBar.SetMaintenanceStatusBarLabel(maintenanceMessage);
					View.MaintenanceStatusBar.SetMaintenanceStatusBarLinkLabel(cloudMessageText);
				}
			}
			else
			{
				SetMaintenanceBarVisible(false);
			}
		}

		/// <summary>
		/// Adds or removes a 30-point bar at the bottom, lifting the time slider to y 30 while the
		/// bar is present; requesting the current state changes no views.
		/// </summary>
		internal void SetMaintenanceBarVisible(bool show)
		{
			if (show && View.MaintenanceStatusBar == null)
			{
				View.MaintenanceStatusBar = new MaintenanceBar();
				View.MaintenanceStatusBar.ViewTappedAction = OnMaintenanceBarTapped;
				View.MaintenanceStatusBar.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
				View.MaintenanceStatusBar.SetFrameSize(new CGSize(View.Bounds.Width, 30));

				View.TimeSliderView?.SetFrameOrigin(new CGPoint(0, 30));
				View.AddSubview(View.MaintenanceStatusBar);
			}
			else if (!show && View.MaintenanceStatusBar != null)
			{
				View.UserAlertSplitView.SetFrameSize(View.Bounds.Size);
				View.MaintenanceStatusBar.RemoveFromSuperview();
				View.MaintenanceStatusBar.Dispose();
				View.MaintenanceStatusBar = null;
				View.TimeSliderView?.SetFrameOrigin(new CGPoint(0, 0));
			}
			// The time slider is created or updated on every call for the main grid, even when the
			// bar did not change.
			var timeOn = gridType == Seldevel.Model.GridType.Main;

			if (timeOn)
			{
				View.CreateOrUpdateTimeSlider();
			}
		}

		/// <summary>
		/// Same layout rules as the maintenance bar, followed by a nudge to the time graph to do
		/// any pending work.
		/// </summary>
		internal void SetCloudConnectBarVisible(bool show)
		{
			if (show && View.CloudConnectStatusBar == null)
			{
				View.CloudConnectStatusBar = new CloudConnectBar();
				View.CloudConnectStatusBar.ViewTappedAction = OnCloudConnectBarTapped;
				View.CloudConnectStatusBar.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
				View.CloudConnectStatusBar.SetFrameSize(new CGSize(View.Bounds.Width, 30));

				View.TimeSliderView?.SetFrameOrigin(new CGPoint(0, 30));
				View.AddSubview(View.CloudConnectStatusBar);
			}
			else if (!show && View.CloudConnectStatusBar != null)
			{
				View.UserAlertSplitView.SetFrameSize(View.Bounds.Size);
				View.CloudConnectStatusBar.RemoveFromSuperview();
				View.CloudConnectStatusBar.Dispose();
				View.CloudConnectStatusBar = null;
				View.TimeSliderView?.SetFrameOrigin(new CGPoint(0, 0));
			}
			TimeGraph.PerformWorkIfApplicable();
		}

		private void OnCloudConnectBarTapped()
		{
			// hide the bar here and in every other trace window
			SetCloudConnectBarVisible(false);
			foreach (TraceWindowController2 window in AppDelegate.GetTraceWindows())
			{
				// Controllers whose View is null are skipped because SetCloudConnectBarVisible
				// reads View.
				if (window.GetContentController() != this && window.GetContentController().View != null)
				{
					window.GetContentController().SetCloudConnectBarVisible(false);
				}
			}
		}

		private void OnMaintenanceBarTapped()
		{
			// hide the bar here and in every other trace window
			SetMaintenanceBarVisible(false);
			foreach (TraceWindowController2 window in AppDelegate.GetTraceWindows())
			{
				if (window.GetContentController() != this && window.GetContentController().View != null)
				{
					window.GetContentController().SetMaintenanceBarVisible(false);
				}
			}
		}


		/// <summary>
		/// Visibility is judged by whether the scroll view is a subview of the main split view.
		/// </summary>
		public bool IsTimeGraphVisible() => View.SplitView.Subviews.Contains(View.TimeGraphScrollView);

		/// <summary>
		/// Hiding saves the current splitter size and lets the remaining pane fill the split view;
		/// showing restores the saved size, so a size chosen before hiding survives.
		/// </summary>
		public void SetTimeGraphVisible(bool show)
		{
			if (!show && View.SplitView.Subviews.Contains(View.TimeGraphScrollView))
			{
				View.HiddenTimeGraphSplitterSize = View.TimeGraphSplitterSize;
				View.TimeGraphScrollView.RemoveFromSuperview();
				View.SplitView.Subviews.FirstOrDefault()?.SetFrameSize(View.SplitView.Frame.Size);
			}
			if (show && !View.SplitView.Subviews.Contains(View.TimeGraphScrollView))
			{
				View.SplitView.AddSubview(View.TimeGraphScrollView);
				View.TimeGraphSplitterSize = View.HiddenTimeGraphSplitterSize;
			}
		}
		#endregion
	}
}
