/*
 * Runs one trace window. Initialize builds the window, the titlebar accessory and its control
 * panel, and the content controller, then subscribes handlers to control panel, menu, table,
 * drag-drop and search events. DetachHandlers runs when the window will close: it removes those
 * subscriptions, disposes the session and raises the closed callbacks. State is shared through the
 * GraphViewModel set with SetSession. It must be set before Initialize, which reads the
 * configuration, host service and column sets from it. Closing goes through OnWindowClosing, which
 * either miniaturizes the window or confirms the close. Subclasses supply InitializeAsync, the
 * toolbar and refresh actions, content refresh and the title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using LocalizationResources;
using IxdaRex.Mac;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using Callbacks;
using HubServer;
using AppShell;
using GraphWidgets;
using App.StringTables;

namespace TraceWindows
{
	public abstract class TraceWindowController2 : NSWindowController
	{
	    /// <summary>
	    /// Default display settings, passed to both the titlebar controller and the content
	    /// controller built in Initialize, so both draw from one instance.
	    /// </summary>
	    public readonly DisplaySettings displaySettings = Seldevel.Settings.DisplaySettings.GetDefaults();

		/// <summary>
		/// The setter records the window in _window before assigning base.Window, so GetMainWindow
		/// returns the same instance the getter casts.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public new TraceWindow Window
		{
			get => (TraceWindow)base.Window;
			set
			{
				SetMainWindow(value);
				base.Window = value;
			}
		}

	    private TraceWindow _window;
	    
		/// <summary>
		/// Closed callbacks, invoked with this controller as the last step of DetachHandlers.
		/// </summary>
		private Action<TraceWindowController2> _event;

		/// <summary>
		/// Set by Close, so that OnWindowClosing ignores the minimize-on-close preference and
		/// really closes.
		/// </summary>
		protected bool isClosing;

		/// <summary>
		/// Set as the first step of DetachHandlers; the main-thread wrappers check it and drop
		/// queued actions once it is true.
		/// </summary>
		protected bool isDetached;

		/// <summary>
		/// Non-null only between a PreventSleep that started a blocker and the AllowSleep that
		/// stops it.
		/// </summary>
		private SleepBlocker _sleepBlocker;

		public abstract Task InitializeAsync();

		protected abstract void HandleToolbarAction(object sender, EventArgs e);

		protected abstract void HandleRefreshAction(object sender, EventArgs e);

		public abstract void RefreshContent();

		public abstract string GetTitle();

	    public TraceWindow GetMainWindow()
	    {
		    return _window;
	    }

	    private void SetMainWindow(TraceWindow t)
	    {
		    _window = t;
	    }
	    public TraceWindowController GetContentController()
	    {
		    return Window.ContentViewController;
	    }
	    /// <summary>
	    /// Adds without a lock. It reads the current delegate, combines t into it, and
	    /// CompareExchange installs the result only if _event still holds the value read. If
	    /// another thread changed it in between, the loop retries, so a concurrent add or remove is
	    /// not lost.
	    /// </summary>
	    public void AddClosed(Action<TraceWindowController2> t)
	    {
		    Action<TraceWindowController2> exchange;
		    Action<TraceWindowController2> original;

		    do
		    {
			    original = _event;
			    var comparand = (Action<TraceWindowController2>)Delegate.Combine(original, t);

			    exchange = Interlocked.CompareExchange(ref _event, comparand, original);
		    }
		    while (exchange != original);
	    }

	    /// <summary>
	    /// Same retry loop as AddClosed. Delegate.Remove drops the last occurrence of t, and it
	    /// leaves the list unchanged when t is absent.
	    /// </summary>
	    public void RemoveClosed(Action<TraceWindowController2> t)
	    {
		    Action<TraceWindowController2> exchange;
		    Action<TraceWindowController2> original;

		    do
		    {
			    original = _event;
			    var comparand = (Action<TraceWindowController2>)Delegate.Remove(original, t);

			    exchange = Interlocked.CompareExchange(ref _event, comparand, original);
		    }
		    while (exchange != original);
	    }

	    /// <summary>
	    /// These accessors walk through Window.ContentViewController, so they only work after
	    /// Initialize has assigned it.
	    /// </summary>
	    public TraceGridView GetTraceGrid()
	    {
		    return Window.ContentViewController.TraceGrid.View;
	    }
	    public TraceGridTableView GetTraceTable()
	    {
		    return Window.ContentViewController.TraceGrid.View.TableView;
	    }
	    public TimeGraphController2 GetTabController()
	    {
		    return Window.ContentViewController.TimeGraph;
	    }
	    public GraphHolderView GetSummaryView()
	    {
		    return Window.ContentViewController.TimeGraph.View;
	    }
	    
	    private TraceTitlebarController _toolbarManager;
	    protected TraceTitlebarController GetTitlebarAccessory()
	    {
		    return _toolbarManager;
	    }

	    protected void SetTitlebarAccessory(TraceTitlebarController t)
	    {
		    _toolbarManager = t;
	    }
	    
	    private IxdaRex.Mac.ControlPanelController _controlPanelController;
	    public IxdaRex.Mac.ControlPanelController GetControlPanel()
	    {
		    return _controlPanelController;
	    }
	    public void SetControlPanel(IxdaRex.Mac.ControlPanelController t)
	    {
		    _controlPanelController = t;
	    }

	    private GraphViewModel _viewModel;
	    
	    protected GraphViewModel GetSession()
	    {
		    return _viewModel;
	    }

	    protected void SetSession(GraphViewModel t)
	    {
		    _viewModel = t;
	    }

	    protected HostService GetHostSettings()
	    {
		    return GetSession().GetHostService();
	    }

	    protected TraceConfiguration GetConfiguration()
	    {
		    return GetSession().Configuration;
	    }

	    protected ColumnSet GetDataSource()
	    {
		    return GetSession().GetPrimaryColumns();
	    }

	    protected ColumnSet GetAlternateDataSource()
	    {
		    return GetSession().GetSecondaryColumns();
	    }
	    
	    /// <summary>
	    /// When true, the next RefreshTargets call skips restarting the tick calculators, and that
	    /// call then clears the flag.
	    /// </summary>
	    private bool _refreshing;
	    
	    protected bool IsRefreshing()
	    {
		    return _refreshing;
	    }

	    protected void SetRefreshing(bool t)
	    {
		    _refreshing = t;
	    }

	    #region Constructors

		public TraceWindowController2()
		{
			
		}

		~TraceWindowController2()
		{
			
		}
		
		#endregion
		
		
		/// <summary>
		/// Order matters. The titlebar accessory must exist before its control panel is read, the
		/// control panel before ApplyClientConfiguration, and the content controller before any
		/// GetTraceTable or GetTraceGrid call. The time slider is created only for
		/// GridType.TimeGraph. The method finishes with layout, then syncs the controls and selects
		/// the session's current interval.
		/// </summary>
		protected void Initialize(GridType t)
		{
			Window = new TraceWindow();
			Window.Delegate = new TraceWindowDelegate();
			Window.Delegate.AddShouldClose(OnWindowClosing);
			Window.Delegate.AddWillClose(DetachHandlers);

			SetTitlebarAccessory(new TraceTitlebarController(t, displaySettings, GetConfiguration()));
			SetControlPanel(GetTitlebarAccessory().GetControlPanel());

			GetControlPanel().AddTargetChanged(OnTargetChanged);
			GetControlPanel().AddReady(OnReady);
			GetControlPanel().AddLatencySettingsChanged(RedrawLatency);
			GetControlPanel().AddIntervalChanged(ApplyTraceInterval);
			GetControlPanel().AddHostSelected(OnHostSelected);
			GetControlPanel().GetMenuButton().Menu.GetNewWindowItem().Activated += OnLoadSettings;
			GetControlPanel().GetMenuButton().Menu.GetActionItem().Activated += HandleToolbarAction;
			GetControlPanel().GetMenuButton().Menu.GetRefreshItem().Activated += HandleRefreshAction;
			GetControlPanel().GetMenuButton().Menu.GetMenuState().AddChanged(PlayButton_StateChanged);
			
			// A selection in the control panel writes straight into the session's interval.
			GetControlPanel().AddIntervalSelected(GetSession().SetInterval);
			GetSession().AddErrorHandler(new ExceptionHandler(ExceptionReporter.Instance.ShowErrorDialog));
			
			GetControlPanel().GetTargetBox().AddHistoryRequested(LoadTargetHistory);
			GetControlPanel().GetTargetBox().AddHistoryRemoved(RemoveTargetHistory);

			ApplyClientConfiguration();
			
			// The host service pulls the collected sample count from this window's graph.
			// DetachHandlers swaps in a provider that returns 0.
			GetHostSettings().SetCollectedCountProvider(_GetClientCollectedPingCount);

			Window.ContentViewController = new TraceWindowController(t, displaySettings, GetDataSource(), GetAlternateDataSource(), GetHostSettings());
			Window.AddTitlebarAccessoryViewController(GetTitlebarAccessory());
			
			GetControlPanel().GetAlertsToggle().AddToggled(ShowHideSidebar);
			Window.ContentViewController.UserAlertVisibilityChanged += UpdateSpacing;
			GetTraceTable().RowSelectionChanged += RefreshTargets;
			GetTraceTable().RowDoubleClicked += HandleTargetChanged;
			Window.ContentView.PP2DragDroppedAsync += ValidateTargetAsync;

		    if (t == GridType.TimeGraph)
		    {
				Window.ContentView.CreateOrUpdateTimeSlider();
		    }

			GetTraceGrid().TargetSearchView.SearchField.Target = this;
			// The search field sends its action to this controller, using a selector name taken
			// from StringCache. SendsWholeSearchString makes AppKit send it when the search is
			// committed rather than on each keystroke.
			GetTraceGrid().TargetSearchView.SearchField.Action = new ObjCRuntime.Selector(StringCache.SearchTextChangedSelector());
			GetTraceGrid().TargetSearchView.SearchField.SendsWholeSearchString = true;
			GetTraceGrid().TargetSearchView.SearchField.OnEscape += SearchField_Escaped;

			Window.ContentView.Layout();
			            
			GetControlPanel().UpdateControls();
			GetControlPanel().SelectInterval(GetSession().GetInterval());
		}

		/// <summary>
		/// The alerts toggle state maps directly: true shows the user alerts, false hides them.
		/// </summary>
		private void ShowHideSidebar(bool value)
		{
			if (value)
			{
				Window.ContentViewController.ShowUserAlerts();
			}
			else
			{
				Window.ContentViewController.HideUserAlerts();
			}
		}
		
		/// <summary>
		/// Runs when user alert visibility changes, forcing constraints and layout to update so the
		/// spacing follows at once.
		/// </summary>
		private void UpdateSpacing()
		{
			Window.UpdateConstraintsIfNeeded();
			Window.LayoutIfNeeded();
		}

		void SearchField_Escaped()
		{ 
			GetTraceGrid().HideSearchWindow(false);
		}

		/// <summary>
		/// Hides the base method. A queued action is skipped if DetachHandlers has run by the time
		/// it executes. Calls made through a base-typed reference bypass this check, because the
		/// method is hidden with new rather than overridden.
		/// </summary>
		[Obfuscation(Exclude = true)]
	    public new void InvokeOnMainThread(Action action)
		{
			base.InvokeOnMainThread(delegate
			{
				if(isDetached) return;
				
				action();
			});
		}

		[Obfuscation(Exclude = true)]
		public new void BeginInvokeOnMainThread(Action action)
		{
			base.BeginInvokeOnMainThread(delegate
			{
				if(isDetached) return;
				
				action();
			});
		}
		
		/// <summary>
		/// Mirrors Initialize subscription by subscription. isDetached is set first so pending
		/// main-thread actions are dropped. The session is disposed before the closed callbacks
		/// receive this controller.
		/// </summary>
		protected virtual void DetachHandlers()
		{
			isDetached = true;
			
			Window.Delegate.RemoveShouldClose(OnWindowClosing);
			Window.Delegate.RemoveWillClose(DetachHandlers);

			GetControlPanel().RemoveTargetChanged(OnTargetChanged);
			GetControlPanel().RemoveReady(OnReady);
			GetControlPanel().RemoveLatencySettingsChanged(RedrawLatency);
			GetControlPanel().RemoveIntervalChanged(ApplyTraceInterval);
			GetControlPanel().RemoveHostSelected(OnHostSelected);
			GetControlPanel().GetMenuButton().Menu.GetNewWindowItem().Activated -= OnLoadSettings;
			GetControlPanel().GetMenuButton().Menu.GetActionItem().Activated -= HandleToolbarAction;
			GetControlPanel().GetMenuButton().Menu.GetRefreshItem().Activated -= HandleRefreshAction;
			GetControlPanel().GetMenuButton().Menu.GetMenuState()
				.RemoveChanged(PlayButton_StateChanged);
			
			GetControlPanel().RemoveIntervalSelected(GetSession().SetInterval);
			GetSession().RemoveErrorHandler(new ExceptionHandler(ExceptionReporter.Instance.ShowErrorDialog));

			GetControlPanel().GetTargetBox().RemoveHistoryRequested(LoadTargetHistory);
			GetControlPanel().GetTargetBox().RemoveHistoryRemoved(RemoveTargetHistory);
			
			GetHostSettings().SetCollectedCountProvider(() => 0);

			GetControlPanel().GetAlertsToggle().RemoveToggled(ShowHideSidebar);
			Window.ContentViewController.UserAlertVisibilityChanged = null;

			GetTraceTable().RowSelectionChanged -= RefreshTargets;
			GetTraceTable().RowDoubleClicked -= HandleTargetChanged;
			Window.ContentView.PP2DragDroppedAsync -= ValidateTargetAsync;
			GetTraceGrid().TargetSearchView.SearchField.OnEscape = null;
			
			Window.Delegate.RemoveWillClose(DetachHandlers);
			GetSession().Dispose();

			// Callers of AddClosed learn here that the window has torn down.
			_event?.Invoke(this);
		}

		/// <summary>
		/// Acts only when the session has a configuration id. If that id no longer resolves to a
		/// client configuration, it falls back to the default id. It then reselects the id in the
		/// menu and starts InitializeAsync, returning before that task completes.
		/// </summary>
		public virtual void Reload()
		{
			if (GetSession().GetConfigurationId() != null)
			{
				var test = AppDelegate.Configurations().GetClientConfiguration(GetSession().GetConfigurationId());
				if (test == null)
				{
					GetSession().SetConfigurationId(AppDelegate.ConfigurationDefaults().GetDefaultConfigID());
				}
				
				ApplyClientConfiguration();

                InitializeAsync();
            }
		}

	    public void ApplyClientConfiguration()
	    {
		    GetControlPanel().GetConfigurationMenu().Select(GetSession().GetConfigurationId());
	    }

	    public void SetTraceInterval(long t)
		{
			GetControlPanel().SetInterval(t);
		}

		protected void RedrawLatency()
		{
			GetTraceTable().RedrawLatencyCellBackgrounds();
			GetSummaryView().RefreshGraphs();
		}
		
		/// <summary>
		/// Copies the stored target history from user settings into the target box's list.
		/// </summary>
		protected void LoadTargetHistory()
		{
			var list = AppDelegate.UserSettings().TargetHistoryList;
			
			GetControlPanel().GetTargetBox().SetHistory(list);
		}

		/// <summary>
		/// Matches case-insensitively with the invariant culture and removes only the first match.
		/// The target box and settings are updated and saved only when a match is found. Example:
		/// history ["a.com","B.com"] with target "b.com" finds index 1, leaving ["a.com"].
		/// </summary>
		protected void RemoveTargetHistory(string target)
		{
			bool Predicate(string t) => t.Equals(target, StringComparison.InvariantCultureIgnoreCase);

			var list = AppDelegate.UserSettings().TargetHistoryList;
			
			var i = list.FindIndex(Predicate);

			if (i > -1)
			{
				list.RemoveAt(i);
				
				GetControlPanel().GetTargetBox()
					.SetHistory(list);
				
				AppDelegate.UserSettings().TargetHistoryList = list;
				AppDelegate.SaveSettings();
			}
		}

		/// <summary>
		/// Moves the target's key to the front: the first case-insensitive match is removed, then
		/// the key is inserted at 0. Example: ["x","y"] plus key "Y" gives ["Y","x"]. Settings are
		/// saved every time.
		/// </summary>
		protected void AddTargetHistory(HostTarget t)
		{
			bool Predicate(string s) => s.Equals(t.GetKey(), StringComparison.InvariantCultureIgnoreCase);

			var list = AppDelegate.UserSettings().TargetHistoryList;
			
			var i = list.FindIndex(Predicate);

			if (i > -1)
			{
				list.RemoveAt(i);
			}
			
			list.Insert(0, t.GetKey());

			AppDelegate.UserSettings().TargetHistoryList = list;
			AppDelegate.SaveSettings();
		}

		/// <summary>
		/// Reposts itself when called off the main thread. The popover anchor is the summary view
		/// if it is in a window, otherwise the trace table, otherwise the window's content view.
		/// </summary>
		protected void ShowFreeLimitation()
		{
			if (!NSThread.Current.IsMainThread)
			{
				BeginInvokeOnMainThread(ShowFreeLimitation);
				return;
			}
			
			ShowFreeWareBanner(StringCache.FreeTimeGraphBanner());
			
			NSView source;
			if (GetSummaryView().Window != null)
			{
				source = GetSummaryView();
			}
			else if (GetTraceTable() != null)
			{
				source = GetTraceTable();
			}
			else
			{
				source = GetMainWindow().ContentView;
			}
			
			HelpPopover.Show(Strings.FreeTimegraphLimitation, source);
	    }

		/// <summary>
		/// Handles a row double-click. Rows whose host has HostID 0 are ignored. Because this is
		/// async void, exceptions cannot reach the caller and are shown in a dialog here.
		/// </summary>
		protected async void HandleTargetChanged(TraceRow t)
		{
			try
			{
				if (t.GetHost().HostID != 0)
				{
					await ConnectHostAsync(t.GetHost(), t.Collector().OriginalTarget);
				}
			}
			catch (Exception e)
			{
				ExceptionReporter.Instance.ShowErrorDialog(e);
			}
		}

		protected virtual async Task ConnectHostAsync(IHost t, string u)
		{
			await GetHostSettings().ConnectAsync(t, u);
		}
		
		/// <summary>
		/// Returns false only for an empty host.
		/// </summary>
		protected virtual bool CanConnect(IHost t)
		{
			if (t.IsEmpty())
			{
				return false;
			}

			return true;
		}

	    /// <summary>
	    /// For each row passed in, turns the host's tick calculator off and back on, skipping hosts
	    /// that have none. The refreshing flag is cleared afterwards whether or not the loop ran.
	    /// </summary>
	    protected void RefreshTargets(IEnumerable<TraceRow> t)
	    {
		    if (!IsRefreshing())
		    {
			    foreach (var item in t)
			    {
				    var g = GetHostSettings().GetTickCalculator(item.GetHost());
				    if (g != null)
				    {
					    g.SetActive(false);
					    g.SetActive(true);
				    }
			    }
		    }

		    SetRefreshing(false);
	    }

		/// <summary>
		/// The graph's sample count is narrowed to int for the host service's provider.
		/// </summary>
		private int _GetClientCollectedPingCount()
		{
			return (int)GetMainWindow().GetTraceViewController().TimeGraph.GetGraph().GetSampleCount();
		}

		protected async void OnLoadSettings(object sender, EventArgs e)
		{
			await AppDelegate.CreateTraceWindowAsync();
		}

		protected virtual void OnTargetChanged(string t)
		{
			
		}

		protected virtual void OnReady()
		{
			
		}
		
		/// <summary>
		/// The default trace interval is saved only after the session has applied the new interval.
		/// On failure the error dialog is shown and the saved default stays unchanged.
		/// </summary>
		protected virtual async void ApplyTraceInterval()
		{
			try
			{
				await GetSession().ApplyIntervalAsync(GetControlPanel().GetSelectedInterval());

				AppDelegate.UserSettings().DefaultTraceInterval = GetControlPanel().GetSelectedInterval();
			}
			catch (Exception exception)
			{
				ExceptionReporter.Instance.ShowErrorDialog(exception);
			}
		}

		protected virtual async void OnHostSelected(HostSelection t)
		{
			try
			{
				await GetSession().SelectHostAsync(t.GetHost());
			}
			catch (Exception exception)
			{
				ExceptionReporter.Instance.ShowErrorDialog(exception);
			}
		}

		/// <summary>
		/// Both menu items follow IsMenuEnabled, which subclasses override; the base always enables
		/// them.
		/// </summary>
		private void PlayButton_StateChanged()
		{
			GetControlPanel().GetMenuButton().Menu.GetActionItem().Enabled = IsMenuEnabled();
			GetControlPanel().GetMenuButton().Menu.GetRefreshItem().Enabled = IsMenuEnabled();
		}

		protected virtual bool IsMenuEnabled()
		{
			return true;
		}

		/// <summary>
		/// Drop target for content-view drag-and-drop; the base accepts without doing anything.
		/// </summary>
		protected virtual Task ValidateTargetAsync(string t)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// If Close did not start this and the preference asks for it, the window is miniaturized
		/// and stays open. Otherwise the method marks the close confirmed, unsubscribes itself,
		/// runs the OnBeforeClose hook, then closes both the window and the controller.
		/// </summary>
		protected void OnWindowClosing()
		{
			if (!isClosing && AppDelegate.Preferences().MinimizeWhenWindowClosed)
			{
				Window.PerformMiniaturize(Window);
				
				return;
			}

			Window.Delegate.SetCloseConfirmed(true);
			Window.Delegate.RemoveShouldClose(OnWindowClosing);

			OnBeforeClose();
			
			Window.Close();
			
			base.Close();
		}

		protected virtual void OnBeforeClose()
		{
			
		}

		/// <summary>
		/// Sets isClosing so the minimize preference is bypassed, then asks the window to close. If
		/// the window is still visible, OnWindowClosing is called directly. It throws if the window
		/// remains visible or the delegate never confirmed the close.
		/// </summary>
		public override void Close()
		{
			isClosing = true;
			
			Window.PerformClose(this);
			
			if (Window.IsVisible)
			{
				OnWindowClosing();
			}

			if (Window.IsVisible)
			{
				throw new Exception($"{StringCache.WindowStillVisible()}{this.GetType()}");
			}

			if (!Window.Delegate.IsCloseConfirmed())
			{
				throw new Exception($"{StringCache.WindowNotClosed()}{this.GetType()}");
			}
		}

		/// <summary>
		/// Idempotent: repeated calls keep the single blocker started for this window until
		/// AllowSleep.
		/// </summary>
		public void PreventSleep()
		{
			if (_sleepBlocker == null)
			{
				_sleepBlocker = new SleepBlocker();
				_sleepBlocker.Start(Window);
			}
		}

		public void AllowSleep()
		{
			if (_sleepBlocker != null)
			{
				_sleepBlocker.Stop();
				_sleepBlocker = null;
			}
		}

		#region Toggle FullScreen

		public void ToggleFullScreen()
		{
			var state = !IsFullScreen();
			SetFullScreen(state);
		}
		
		public bool IsFullScreen()
		{
			return (Window.StyleMask & NSWindowStyle.FullScreenWindow) == NSWindowStyle.FullScreenWindow;
		}

		/// <summary>
		/// Does nothing when the window is already in the requested state. FullScreenPrimary is set
		/// before entering full screen, and Default is restored after leaving it.
		/// </summary>
		public void SetFullScreen(bool state)
		{
			if (state && !IsFullScreen())
			{
				Window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenPrimary;
				Window.ToggleFullScreen(this);
			}

			if (!state && IsFullScreen())
			{
				Window.ToggleFullScreen(this);
				Window.CollectionBehavior = NSWindowCollectionBehavior.Default;
			}
		}

		#endregion

		public void RefreshLayout()
		{
			GetControlPanel().GetLegend().Refresh();
			GetTraceTable().RedrawLatencyCellBackgrounds();
			GetSummaryView().ResetLayout();
		}

		/// <summary>
		/// Does nothing when AppDelegate.Log2 is null.
		/// </summary>
		public void Log(string message) => AppDelegate.Log2?.Info(message);

		/// <summary>
		/// Reposts itself to the main thread. The null-conditional chain skips quietly if the
		/// accessory, its view or the banner is missing.
		/// </summary>
		public void ShowFreeWareBanner(string t)
		{
			if (!NSThread.Current.IsMainThread)
			{
				BeginInvokeOnMainThread(() => ShowFreeWareBanner(t));
				return;
			}

			GetTitlebarAccessory()?.View?.FreeWareBanner?.Show(t);
		}

		public void ShowHistoryNag()
		{
			if (!NSThread.Current.IsMainThread)
			{
				BeginInvokeOnMainThread(ShowHistoryNag);
				return;
			}
			
			ShowFreeWareBanner(StringCache.HistoryNagBanner());
			
			HelpPopover.Show(Strings.TimeGraphHistoryAnalysisNag, GetSummaryView());
		}
		
		/// <summary>
		/// The alert appears after a 500 ms delay and offers a single cancel button. The token
		/// source goes to the presenter, and ResolveAddressAsync cancels it when resolution
		/// finishes first.
		/// </summary>
		private Task<bool> ShowDnsLookupAlert(CancellationTokenSource t, string u)
		{
			var task = AlertPresenter.ShowDelayed<bool>(TimeSpan.FromMilliseconds(500), Window, t, NSAlertStyle.Informational,
				Strings.DnsLookingUpTitle,
				Strings.DnsLookingUpMessage + u,
				new[] { ActionButton<bool>.Create(Strings.DnsCancelLookup, true) });
			
			return task;
		}
		
	    /// <summary>
	    /// Races DNS resolution against the lookup alert. If resolution completes first, the
	    /// alert's token is cancelled and the address is returned; a faulted resolution rethrows
	    /// here. If the alert task completes first, for example via its cancel button, the method
	    /// returns null.
	    /// </summary>
	    public async Task<IPAddress> ResolveAddressAsync(HostTarget t)
	    {
		    CancellationTokenSource source = new CancellationTokenSource();

		    var task1 = HostResolver.ResolveAddressAsync(DiscoveryServices.GetDefault(), t);
		    var task2 = ShowDnsLookupAlert(source, t.GetKey());

		    IPAddress result = null;
		    Task task = await Task.WhenAny(task1, task2);

		    if (task == task1)
		    {
			    source.Cancel();
			    
			    result = await task1;
		    }
		    
		    return result;
	    }

	    /// <summary>
	    /// Looks the text up among the session's collectors. On a match in a summary window, it
	    /// selects and scrolls to the matching row. Otherwise AppDelegate.CreateCollectorAsync
	    /// creates a collector and fills openedWindows, and each of those windows is shown. If none
	    /// opened, a not-found suffix is appended to the field. Errors go to the dialog.
	    /// </summary>
	    [Foundation.Action("searchTextChanged:")]
		public async void OnSearchTextChanged(NSObject t)
		{
			try
			{
				if (this is ISummaryWindow)
				{
					ButtonStyler.Apply(GetTraceTable());
				}

				var search = t as EscapeSearchField;

				ICollector controller = null;
				GetSession().FindCollector(search.StringValue, ref controller);

				if (controller != null)
				{
					if (this is ISummaryWindow)
					{
						var grid = this.GetTraceTable();

						var row = grid.Rows.FirstOrDefault(r =>
							r.RowItem().Collector().OriginalTarget == controller.OriginalTarget);
						
						var index = grid.Rows.IndexOf(row);
						
						grid.SelectRow(index, false);
						grid.ScrollRowToVisible(index);
					}
				}
				else
				{
					var openedWindows = new List<TraceWindowController2>();
					
					var preserve = await AppDelegate.CreateCollectorAsync(search.StringValue, openedWindows);
					
					// Reversed so the windows are shown in the opposite order from the one in
					// which they were added to the list.
					openedWindows.Reverse();
					
					foreach (var window in openedWindows)
					{
						window.ShowWindow(null);

						if (window is ISummaryWindow)
						{
							var grid = window.GetTraceTable();

							var row = grid.Rows.FirstOrDefault(r =>
								r.RowItem().Collector().OriginalTarget == preserve.OriginalTarget);
							
							var index = grid.Rows.IndexOf(row);
							
							grid.SelectRow(index, false);
							grid.ScrollRowToVisible(index);
						}
					}

					// An empty list means no window was opened for the text. The suffix marks the
					// search as unmatched, and this window is brought forward.
					if (!openedWindows.Any())
					{
						search.StringValue += StringCache.NotFoundSuffix();
						ShowWindow(Window);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionReporter.Instance.ShowErrorDialog(ex);
			}
		}
    }
}
