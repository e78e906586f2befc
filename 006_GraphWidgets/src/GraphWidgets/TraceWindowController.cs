using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;

using Foundation;
using IxdaRex.Mac;
using ScanException = IxdaRex.Mac.ScanException;
using static IxdaRex.Mac.TraceGridTableView;

using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ImportExport;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utils;
using Seldevel.ViewModel;
using App.StringTables;
using AppShell;
using Callbacks;
using HubServer;
using Panels;
using TraceWindows;
using A;
using a;
using C;
using c;
using D;
using E;

namespace GraphWidgets
{
	/// <inheritdoc />
	public partial class TraceWindowController : TraceWindowController2
	{
		private TraceGridRowMenu TraceGridTableViewController;

		private const string NewTabTraceSentScript =
    @"
         set theSubject to ""IxdaRex Sample Set and Image, {0}""
         set theBody to ""I've included a screenshot and IxdaRex collected data to {0}.""
         set theDataName to ""Collected Data.pp2""

         tell application ""Mail""
            set theNewMessage to make new outgoing message with properties {{subject:theSubject, content:theBody & return & return, visible:true}}
            tell theNewMessage
               set visible to true
               try
                  make new attachment with properties {{ file name:""{2}"" }} at after the last word of the last paragraph
                  make new attachment with properties {{ file name:""{1}"" }} at after the last word of the last paragraph
                  set message_attachment to 1
               on error errmess -- oops
                  log errmess -- log the error
                  set message_attachment to 1
               end try
               activate
            end tell
         end tell
      ";

		[System.Reflection.ObfuscationAttribute(Exclude = true)]
		public TraceWindowViewModel ViewModel
		{
			get
			{
				return (TraceWindowViewModel)base.GetSession();
			}
			set
			{
				base.SetSession(value);
			}
		}

		public TraceWindowController() : 
			base()
		{
			this.InitializeViewModel();
			base.Initialize(GridType.Trace);
			Window.ContentView.TimeSliderView.Target = this;
			Window.ContentView.TimeSliderView.Action = new ObjCRuntime.Selector(StringCache.TimeSliderActionName());
			base.GetTraceTable().IsTargetHost = new IsTargetHostDelegate(ViewModel.IsTargetHost);
			base.GetTraceTable().GetTargetHost = new Func<IHost>(this.GetTargetHost);
			this.TraceGridTableViewController = new TraceGridRowMenu(new ItemListProvider(base.GetTraceTable().GetSelectedTableRows), base.GetHostSettings());
			base.GetTraceTable().SetRowContextMenu(this.TraceGridTableViewController);
			base.GetControlPanel().GetSessionButton().Menu.GetSaveItem().Activated += new EventHandler(this.SaveSessionMenuItemActivated);
			base.GetControlPanel().GetSessionButton().Menu.GetDontSaveItem().Activated += new EventHandler(this.DontSaveSessionMenuItemActivated);
			base.GetControlPanel().GetSessionButton().Menu.GetStopAndCloseItem().Activated += new EventHandler(this.StopAndCloseMenuItemActivated);
			base.GetControlPanel().GetSessionButton().Menu.GetDiscardItem().Activated += new EventHandler(this.DiscardMenuItemActivated);
			base.GetControlPanel().GetSessionButton().View.AddClickHandler(new Action(this.TogglePersistenceMode));
			this.UpdateWindowTitle();
			ViewModel.ConfigurationLoaded(new Action<string>(TraceWindowLoadedHandler));
			ViewModel.StatusChanged(new CollectorStatusChangedHandler(OnCollectorStatusChanged));
			base.GetHostSettings().SetHostValidator(new HostValidator(this.EnsureHostAllowed));
			ViewModel.GetGridData().AddSamplesUpdated(new BatchCompletedHandler(this.OnRowsUpdated));
			AppDelegate.GetPingServer().AddSentinelStatusHandler(new SentinelOnlineStatusChangedHandler(SentinelOnlineStatusChanged));
		}

		private void SaveSessionMenuItemActivated(object sender, EventArgs e)
		{
			TaskObserver.Observe(ViewModel.SetPersistenceModeAsync(SessionPersistenceMode.PersistLocally), new Action<Exception>(ExceptionReporter.Instance.ShowErrorDialog));
		}

		private void DontSaveSessionMenuItemActivated(object sender, EventArgs e)
		{
			TaskObserver.Observe(ViewModel.SetPersistenceModeAsync(SessionPersistenceMode.AdHoc), new Action<Exception>(ExceptionReporter.Instance.ShowErrorDialog));
		}

		[Foundation.Action("valueChanged:")]
		public void OnSearchTextChanged(NSObject sender)
		{
			NSSlider slider = sender as NSSlider;
			if (slider == null) {
				return;
			}
			DateTime dateTime;
			try {
				DateTime dateTime2 = ((long)slider.DoubleValue).FromUnixTime();
				dateTime = dateTime2.ToUniversalTime();
			}
			catch (ArgumentOutOfRangeException) {
				dateTime = DateTime.UtcNow;
				dateTime = dateTime.ToUniversalTime();
			}

			base.GetHostSettings().FocusOn(null, dateTime, base.GetConfiguration().GetGraphedPeriod());
			base.GetConfiguration().SetFollowingNow(Math.Abs(slider.MaxValue - slider.DoubleValue) < ((GraphViewModel)ViewModel).GetTraceInterval().TotalMilliseconds * 2d);
		}

		private void SentinelOnlineStatusChanged(IMagnetoSentinelOnlineStatusChangedArgs args)
		{
			if (args.SentinelUniqueID != ViewModel?.GetCollector()?.SentinelID) {
				return;
			}
			BeginInvokeOnMainThread(delegate {
				if (!args.IsOnline) {
					IClientSentinelInfo sentinel = AppDelegate.ClientSentinels.FirstOrDefault(x => x.UniqueID == args.SentinelUniqueID);
					TraceGridView traceGrid = base.GetTraceGrid();
					string sentinelName = sentinel != null ? sentinel.Name : null;
					if (sentinelName == null) {
						sentinelName = args.SentinelUniqueID;
					}
					traceGrid.ShowNoticeBar(StringCache.CachedString983() + sentinelName + StringCache.CachedString984());
					return;
				}
				base.GetTraceGrid().HideNoticeBar();
			});
		}

		private bool EnsureHostAllowed(IHost host, string sessionKey)
		{
			if (CanConnect(host)) {
				return true;
			}
			base.ShowFreeLimitation();
			return false;
		}

		private async void DiscardMenuItemActivated(object sender, EventArgs e)
		{
			try {
				await ViewModel.CloseCollectorAsync(false);
				((GraphViewModel)ViewModel).Dispose();
				Close();
			}
			catch (Exception exception) {
				ExceptionReporter.Instance.ShowErrorDialog(exception);
			}
		}

		private async void StopAndCloseMenuItemActivated(object sender, EventArgs e)
		{
			try {
				await GetTitlebarAccessory();
				Close();
			}
			catch (Exception exception) {
				ExceptionReporter.Instance.ShowErrorDialog(exception);
			}
		}

		private void TraceWindowLoadedHandler(string filePath)
		{
			if (!string.IsNullOrEmpty(filePath)) {
				this.BeginInvokeOnMainThread(delegate {
					string message = DateTime.Now.ToShortDateString() + StringCache.NewLineSeparator() + DateTime.Now.ToShortTimeString() + StringCache.NewLineSeparator() + filePath;
					base.GetTraceGrid().ShowNoticeBar(message);
				});
			}
		}

		private void SelectHostRow(string target, int hostId)
		{
			Dictionary<TraceRow, GridRow> gridRowToHostPairItem = base.GetTraceTable().Rows.ToDictionary(x => x.RowItem(), x => x);
			TraceRow firstOrDefault = base.GetTraceTable().GetTraceGraphRows().FirstOrDefault((x) => x.GetHost().HostID == hostId);
			if (firstOrDefault != null) {
				GridRow gridRow = gridRowToHostPairItem[firstOrDefault];
				int rowIndexToSelect = base.GetTraceTable().Rows.IndexOf(gridRow);
				base.GetTraceTable().SelectRow(rowIndexToSelect, false);
			}
		}

		private void OnFollowingNowChanged(long timeInterval)
		{
			((GraphViewModel)ViewModel).TimeGraphFollowingNowChanged(timeInterval);
		}

		public override async Task InitializeAsync()
		{
			string configId = ((GraphViewModel)ViewModel).GetConfigurationId();
			if (string.IsNullOrEmpty(configId)) {
				configId = AppDelegate.GetPingServer().GetDefaultConfigID();
			}
			ClientConfiguration configuration = AppDelegate.GetConfigurationStore().GetClientConfiguration(configId);
			if (configuration == null) {
				configId = AppDelegate.GetPingServer().GetDefaultConfigID();
				configuration = AppDelegate.GetConfigurationStore().GetClientConfiguration(configId);
				await ((GraphViewModel)ViewModel).SetConfigurationAsync(configId);
			}
			if (configuration != null) {
				AppDelegate.GetInstance().BeginInvokeOnMainThread(delegate {
					displaySettings.CopyFrom(configuration.DisplaySettings);
					base.RefreshLayout();
					UpdateWindowTitle();
				});
			}
			else {
				try {
					throw new Exception(StringCache.MissingConfigurationPrefix() + configId);
				}
				catch (Exception exception) {
					ExceptionReporter.Instance.ShowErrorDialog(exception);
				}
			}
		}

		private async void TogglePersistenceMode()
		{
			try {
				SessionPersistenceMode? persistenceMode = await ViewModel.GetPersistenceModeAsync();
				if (persistenceMode == SessionPersistenceMode.PersistLocally) {
					await ViewModel.SetPersistenceModeAsync(SessionPersistenceMode.AdHoc);
				}
				else {
					await ViewModel.SetPersistenceModeAsync(SessionPersistenceMode.PersistLocally);
				}
			}
			catch (Exception exception) {
				ExceptionReporter.Instance.ShowErrorDialog(exception);
			}
		}

		private void InitializeViewModel()
		{
			ViewModel = new TraceWindowViewModel(AppDelegate.GetPingServer(), AppDelegate.GetLicenseManager(), displaySettings, AppDelegate.GetPersistence(), AppDelegate.GetTraceProcessor(), new MainThreadDispatcher(this.DispatchToMainThread));
			ViewModel.GetGridData().SetUpdateThrottle(TimeSpan.FromMilliseconds(50d));
			((GraphViewModel)ViewModel).GraphState.SetFocusMode(GraphTabViewModel.FocusMode.BestForCatchingProblems);
			((GraphViewModel)ViewModel).GraphState.ApplyFocusPeriod(displaySettings.FocusPeriod);
			((GraphViewModel)ViewModel).GraphState.ApplyGraphPeriod(displaySettings.GraphPeriod);
			((GraphViewModel)ViewModel).GraphState.AddRoundTripChanged(new Action(OnRoundTripChanged));
			((GraphViewModel)ViewModel).GraphState.AddRangeChanged(new Action(this.OnGraphRangeChanged));
			ViewModel.AddTargetHostChangedHandler(new TargetHostChangedHandler(this.OnTargetHostChanged));
			ViewModel.AddTraceIntervalChanged(new TraceIntervalChangedEventHandler(this.OnTraceIntervalChanged));
			ViewModel.RemovePersistenceModeChangedHandler(new Action<SessionPersistenceMode>(this.OnPersistenceModeChanged));
			ViewModel.AddPersistenceModeChangedHandler(new Action<SessionPersistenceMode>(this.OnPersistenceModeChanged));
			ViewModel.AddConfigurationChangedHandler(new Func<IConfigurationChangedArgs, Task>(this.OnConfigurationChanged));
			ViewModel.AddHostSelectedHandler(new HostSelectedHandler(this.SelectHostRow));
			((GraphViewModel)ViewModel).GraphState.AddFocusChanged(new Action(this.OnFocusChanged));
			((GraphViewModel)ViewModel).GetTimeline().AddChangedHandler(new Action<TimelineChange>(this.OnTimelineChanged));
			Task.Run(new Func<Task>(ApplyDefaultTraceIntervalAsync));
			BeginInvokeOnMainThread(new Action(InitializeTimeSlider));
		}

		private void OnTimelineChanged(TimelineChange change)
		{
			this.RefreshTimeSliderVisibility();
		}

		private void RefreshTimeSliderVisibility()
		{
			BeginInvokeOnMainThread(new Action(UpdateTimeSliderVisibility));
		}

		private void OnGraphRangeChanged()
		{
			BeginInvokeOnMainThread(new Action(UpdateTimeSliderRange));
		}

		private void OnTargetHostChanged(ITargetHostChangedArgs args)
		{
			BeginInvokeOnMainThread(new Action(UpdateTargetHostDisplay));
		}

		private void UpdateWindowTitle()
		{
			if (ViewModel.HasCollector()) {
				if (((GraphViewModel)ViewModel).GetTargetSettings().IncludeSettingsNameInTargetDesc && AppDelegate.GetLicense().IsProMode()) {
					Window.Title = string.Format(StringCache.TitleWithSettingsFormat(), ViewModel.GetTargetHost().PreferredName, ViewModel.GetSettingsName());
					return;
				}
				Window.Title = ViewModel.GetTargetHost().PreferredName;
				return;
			}
			Window.Title = StringCache.DefaultWindowTitle();
		}

		protected override async Task ValidateTargetAsync(string target)
		{
			if (ViewModel.HasCollector() && ViewModel.IsImported()) {
				CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
				string message = StringCache.CachedString985() + target;
				int choice = await AlertPresenter.ShowChoiceAsync<int>(Window, cancellationTokenSource, NSAlertStyle.Informational, AppDelegate.GetApplicationName(), message, new ActionButton<int>[] {
					ActionButton<int>.Create(StringCache.CancelButtonText(), 0),
					ActionButton<int>.Create(StringCache.CachedString986(), 1),
					ActionButton<int>.Create(StringCache.CachedString987(), 2)
				});
				if (choice == 0) {
					return;
				}
				if (choice == 1) {
					AppDelegate.GetInstance().OpenFile(null, target);
					return;
				}
				await GetTitlebarAccessory();
			}
			await ShowFreeWareBanner(target);
		}

		protected override async void HandleToolbarAction(object sender, EventArgs e)
		{
			try {
				base.GetTraceTable().Reset();
				SessionPersistenceMode? persistenceMode = await ViewModel.GetPersistenceModeAsync();
				if (ViewModel.GetTargetName() == null) {
					return;
				}
				await StartTraceForTargetAsync(ViewModel.GetCollector().GetOriginalTargetWithAlias(), false);
				if (persistenceMode.HasValue && ViewModel.HasCollector()) {
					await ViewModel.SetPersistenceModeAsync(persistenceMode.Value);
				}
			}
			catch (Exception exception) {
				ExceptionReporter.Instance.ShowException(exception, false, Window, null, null);
			}
		}

		protected override async void HandleRefreshAction(object sender, EventArgs e)
		{
			try {
				await GetTitlebarAccessory();
			}
			catch (Exception exception) {
				ExceptionReporter.Instance.ShowErrorDialog(exception);
			}
			Close();
		}

		public TraceWindowDetails GetSummaryView()
		{
			TraceWindowDetails result;
			try {
				Window.ContentViewController.EnsurePainted();
				if (!ViewModel.HasCollector()) {
					result = null;
				}
				else {
					if (!ViewModel.HasTraceData()) {
						result = null;
					}
					else {
						TraceWindowDetails traceWindowDetail = new TraceWindowDetails();
						traceWindowDetail.SplitterBarLocation = Window.ContentView.TimeGraphSplitterSize;
						traceWindowDetail.WindowPosition = RectExtensions.ToSeldevelRect(Window.Frame);
						AppDelegate.ClampRectToMinimumSize(traceWindowDetail.WindowPosition);
						traceWindowDetail.SessionID = ViewModel.GetSessionId();
						traceWindowDetail.ColumnDisplayStates = base.GetTraceTable().GetColumnDisplayStates();
						traceWindowDetail.TimeGraphHostIDs = base.GetHostSettings().GetHosts().Select(x => x.HostID).ToList();
						traceWindowDetail.TimeGraphViewPeriod = base.GetConfiguration().GetGraphedPeriod();
						if (base.GetConfiguration().GetFocusMode() == GraphTabViewModel.FocusMode.BestForCatchingProblems) {
							traceWindowDetail.FocusPeriod = -1d;
						}
						else if (base.GetConfiguration().GetFocusMode() == GraphTabViewModel.FocusMode.Fit) {
							traceWindowDetail.FocusPeriod = -2d;
						}
						else {
							traceWindowDetail.FocusPeriod = base.GetConfiguration().GetFocusPeriod().TotalMilliseconds;
						}

						result = traceWindowDetail;
					}
				}
			}
			catch (Exception exception) when (ExceptionUtility.IsExpectedException(exception)) {
				result = null;
			}
			catch (Exception throwable) {
				ExceptionReporter.Instance.ShowErrorDialog(throwable);
				result = null;
			}
			return result;
		}

		protected override void OnBeforeClose()
		{
			base.GetControlPanel().GetSessionButton().Menu.GetSaveItem().Activated -= new EventHandler(this.SaveSessionMenuItemActivated);
			base.GetControlPanel().GetSessionButton().Menu.GetDontSaveItem().Activated -= new EventHandler(this.DontSaveSessionMenuItemActivated);
			base.GetControlPanel().GetSessionButton().Menu.GetStopAndCloseItem().Activated -= new EventHandler(this.StopAndCloseMenuItemActivated);
			base.GetControlPanel().GetSessionButton().Menu.GetDiscardItem().Activated -= new EventHandler(this.DiscardMenuItemActivated);
			base.GetControlPanel().GetSessionButton().View.RemoveClickHandler(new Action(this.TogglePersistenceMode));
			ViewModel.RemoveConfigurationLoadedHandler(new Action<string>(TraceWindowLoadedHandler));
			ViewModel.RemoveStatusChangedHandler(new CollectorStatusChangedHandler(OnCollectorStatusChanged));
			ViewModel.GetGridData().RemoveSamplesUpdated(new BatchCompletedHandler(this.OnRowsUpdated));
			AppDelegate.GetPingServer().RemoveSentinelStatusHandler(new SentinelOnlineStatusChangedHandler(SentinelOnlineStatusChanged));
			((GraphViewModel)ViewModel).GraphState.RemoveRoundTripChanged(new Action(OnRoundTripChanged));
			((GraphViewModel)ViewModel).GraphState.RemoveRangeChanged(new Action(this.OnGraphRangeChanged));
			ViewModel.RemoveTargetHostChangedHandler(new TargetHostChangedHandler(this.OnTargetHostChanged));
			ViewModel.RemoveTraceIntervalChanged(new TraceIntervalChangedEventHandler(this.OnTraceIntervalChanged));
			ViewModel.RemovePersistenceModeChangedHandler(new Action<SessionPersistenceMode>(this.OnPersistenceModeChanged));
			ViewModel.RemoveConfigurationChangedHandler(new Func<IConfigurationChangedArgs, Task>(this.OnConfigurationChanged));
			ViewModel.RemoveHostSelectedHandler(new HostSelectedHandler(this.SelectHostRow));
			((GraphViewModel)ViewModel).GraphState.RemoveFocusChanged(new Action(this.OnFocusChanged));
			((GraphViewModel)ViewModel).GetTimeline().RemoveChangedHandler(new Action<TimelineChange>(this.OnTimelineChanged));
			try {
				CollectorStatus status = ViewModel.GetStatus();
				if (status == CollectorStatus.Paused || status == CollectorStatus.Running) {
					SessionPersistenceMode? persistenceMode = ViewModel.GetPersistenceMode();
					if (persistenceMode == SessionPersistenceMode.PersistLocally) {
						if (!AppDelegate.IsAppStoreBuild() || !AppDelegate.GetLicense().IsFreeMode()) {
							this.GetTitlebarAccessory();
						}
					}
				}
			}
			catch (Exception exception) {
				ExceptionReporter.Instance.ShowErrorDialog(exception);
			}
			Window.ContentView.TimeSliderView.Target = null;
			base.OnBeforeClose();
		}

		protected override async void OnHostSelected(HostMenuItem hostItem)
		{
			base.OnHostSelected(hostItem);
			try {
				IBaseConfiguration configuration = AppDelegate.GetPingServer().GetConfigurations().FirstOrDefault(x => x.ID == hostItem.GetId());
				if (configuration != null) {
					await ((GraphViewModel)ViewModel).SetConfigurationAsync(configuration.ID);
				}
			}
			catch (Exception exception) {
				ExceptionReporter.Instance.ShowErrorDialog(exception);
			}
		}

		protected override bool CanConnect(IHost host)
		{
			if (!base.CanConnect(host)) {
				return false;
			}
			if (AppDelegate.GetLicense().IsFreeMode() && !ViewModel.IsTargetHost(host)) {
				return false;
			}
			return true;
		}

		protected override async void OnReady()
		{
			try {
				if (ViewModel.IsImported()) {
					await ViewModel.ReloadAsync();
					return;
				}
				string target = base.GetControlPanel().GetTargetField().GetText().Trim();
				await StartTraceForTargetAsync(target, true);
			}
			catch (Exception exception) {
				ExceptionReporter.Instance.ShowErrorDialog(exception);
			}
		}

		protected override void OnTargetChanged(string target)
		{
			if (string.IsNullOrWhiteSpace(target)) {
				return;
			}
			TaskObserver.Observe(this.StartTraceForTargetAsync(target, true), new Action<Exception>(ExceptionReporter.Instance.ShowErrorDialog));
		}

		public async Task StartTraceForAddressAsync(IPAddress address, long? sentinelId = null)
		{
			string text = address.ToString();
			if (string.IsNullOrEmpty(text)) {
				if (sentinelId.HasValue) {
					ExceptionReporter.Instance.ShowErrorDialog(new Exception(StringCache.CachedString988()));
					Close();
				}
				return;
			}
			try {
				await StartTraceForTargetAsync(address.ToString(), true);
			}
			catch (Exception exception) {
				ExceptionReporter.Instance.ShowErrorDialog(exception);
			}
		}

		public async Task StartTraceForTargetAsync(string target, bool selectIfExisting = true)
		{
			if (!AppDelegate.GetLicense().CanTrace()) {
				return;
			}
			TargetSpec targetSpec;
			try {
				targetSpec = TargetSpec.Parse(target, false);
				if (selectIfExisting && ViewModel.HasCollector() && ViewModel.GetTargetName() == targetSpec.GetKey() && !ViewModel.GetCollector().IsNew()) {
					await Task.Run(() => SelectEquivalentTraceTarget(target));
					return;
				}
			}
			catch (ScanException ex) {
				await AlertPresenter.ShowMessageAsync(Window, LocalizationResources.Strings.InvalidTraceTarget, ex.Message, NSAlertStyle.Warning);
				return;
			}
			IPAddress ping = null;
			try {
				ping = await ResolveAddressAsync(targetSpec);
				await GetTitlebarAccessory();
				string text = await AppDelegate.GetPingServer().CreateNewTraceAsync(target, ping, targetSpec.b(), ((GraphViewModel)ViewModel).GetConfigurationId(), ((GraphViewModel)ViewModel).GetTraceInterval(), null, true);
				ICollector collector = await AppDelegate.GetPingServer().GetCollectorByIDAsync(text);
				if (ViewModel.HasCollector()) {
					await ViewModel.CloseCollectorAsync(true);
				}
				await ApplyCollectorAsync(collector);
				await ViewModel.StartTraceAsync();
			}
			catch (TraceTargetException ex) {
				await AlertPresenter.ShowMessageAsync(Window, LocalizationResources.Strings.InvalidTraceTarget, ex.Message, NSAlertStyle.Warning);
			}
		}

		public async Task GetTitlebarAccessory()
		{
			await ViewModel.CloseCollectorAsync(true);
			((GraphViewModel)ViewModel).GraphState.Reset();
		}

		private async Task ApplyCollectorAsync(ICollector collector)
		{
			await ViewModel.AttachCollectorAsync(collector);
			await InitializeAsync();
			if (ViewModel.GetCollector() == null) {
				return;
			}
			CollectorStatus newStatus = await ViewModel.GetCollector().GetStatusAsync();
			await OnCollectorStatusChanged(new CollectorStatusEventArgs
			{
				NewStatus = newStatus,
				CollectorID = ViewModel.GetCollector().CollectorID
			});
		}

		public async Task RestoreWindowDetailsAsync(TraceWindowDetails traceWindowDetail)
		{
			AppDelegate.GetInstance().InvokeOnMainThread(delegate {
				CGRect frame = RectExtensions.ToCGRect(AppDelegate.ClampRectToMinimumSize(traceWindowDetail.WindowPosition));
				Window.SetFrame(frame, true);
				Window.ContentView.HiddenTimeGraphSplitterSize = traceWindowDetail.SplitterBarLocation;
				base.GetTraceTable().ApplyColumnDisplayStates(traceWindowDetail.ColumnDisplayStates);
				if (traceWindowDetail.FocusPeriod > 0.0) {
					TimeSpan timeSpan = TimeSpan.FromMilliseconds(traceWindowDetail.FocusPeriod);
					base.GetConfiguration().SetFocusMode(GraphTabViewModel.FocusMode.Fixed);
					base.GetConfiguration().SetFocusPeriod(timeSpan);
				}
				else if (traceWindowDetail.FocusPeriod == -1.0) {
					base.GetConfiguration().SetFocusMode(GraphTabViewModel.FocusMode.BestForCatchingProblems);
				}
				else if (traceWindowDetail.FocusPeriod == -2.0) {
					base.GetConfiguration().SetFocusMode(GraphTabViewModel.FocusMode.Fit);
				}

				if (traceWindowDetail.TimeGraphViewPeriod != default(TimeSpan) && !AppDelegate.GetLicense().IsFreeMode()) {
					base.GetConfiguration().SetViewWidth(traceWindowDetail.TimeGraphViewPeriod);
				}
			});
			foreach (int hostId in traceWindowDetail.TimeGraphHostIDs) {
				IHost host = ViewModel.FindHost(hostId);
				if (host != null) {
					await base.GetHostSettings().AddHostAsync(host, ViewModel.GetSessionKey());
				}
			}
		}

		public async Task SetCollectorAsync(ICollector collector)
		{
			await GetTitlebarAccessory();
			await ApplyCollectorAsync(collector);
		}

		public async Task ShowFreeWareBanner(string filePath)
		{
			try {
				try {
					await GetTitlebarAccessory();
					ICollector collector = await TraceFileImporter.ImportAsync(Window, filePath);
					await ApplyCollectorAsync(collector).ConfigureAwait(false);
					await ViewModel.StartTraceAsync();
				}
				catch (CrcValidationFailedException) {
					ErrorReportingController errorReportingController = new ErrorReportingController();
					errorReportingController.Show();
				}
				catch (OperationCanceledException) {
				}
				catch (Exception throwable) {
					ExceptionReporter.Instance.ReportSilently(throwable);
					throw (new Exception(StringCache.CachedString989() + Path.GetExtension(filePath).ToUpper().Remove(0, 1) + StringCache.CachedString990()));
				}
			}
			catch (AggregateException exception) {
				ExceptionReporter.Instance.ShowErrorDialog(exception);
			}
		}

		public async Task ImportTraceFromPathAsync(string filePath)
		{
			try {
				await GetTitlebarAccessory();
				ICollector collector = await SampleFileLoader.LoadCollectorAsync(Window, filePath);
				await ApplyCollectorAsync(collector).ConfigureAwait(false);
				await ViewModel.StartTraceAsync();
			}
			catch (CrcValidationFailedException) {
				ErrorReportingController errorReportingController = new ErrorReportingController();
				errorReportingController.Show();
			}
			catch (OperationCanceledException) {
			}
			catch (Exception throwable) {
				ExceptionReporter.Instance.ShowException(throwable, false, Window, null, null);
			}
		}

		public async void GetControlPanel()
		{
			string tempDirectory = Path.GetTempPath() + Guid.NewGuid().ToString() + Path.DirectorySeparatorChar.ToString();
			Directory.CreateDirectory(tempDirectory);
			string dataPath = tempDirectory + StringCache.CachedString991();
			string imagePath = tempDirectory + StringCache.CachedString992();
			try {
				FileStream fs = new FileStream(dataPath, FileMode.Create);
				await ViewModel.ExportPp2Async(fs, -1, default(DateTime), default(DateTime));
				fs.Flush();
				await fs.DisposeAsync();
				fs = new FileStream(imagePath, FileMode.Create);
				await TraceImageExporter.ExportPngAsync(this, fs);
				fs.Flush();
				string parameter = string.Format(StringCache.CachedString993(), EscapeAppleScriptString(ViewModel.GetTargetName()), EscapeAppleScriptString(dataPath), EscapeAppleScriptString(imagePath));
				NSAppleScript nSAppleScript = new NSAppleScript(parameter);
				NSDictionary error;
				nSAppleScript.ExecuteAndReturnError(out error);
				fs = null;
			}
			finally
			{
				File.Delete(dataPath);
				File.Delete(imagePath);
				Directory.Delete(tempDirectory);
			}
		}

		private static string EscapeAppleScriptString(string value)
		{
			return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		public async Task SetRefreshing(bool exportAll)
		{
			try {
				AlertRequest savePanel = new AlertRequest(LocalizationResources.Strings.PP2FileDialogSaveTitle, ViewModel.GetTargetHost().PreferredName, new string[1] { StringCache.CachedString968() });
				string resultPath = await savePanel.ShowAsync();
				FileStream fs = new FileStream(resultPath, FileMode.Create);
				LoadingSheet loadingSheet = LoadingSheet.Show(isCancelable: true, StringCache.CachedString994(), Window);
				try {
					if (exportAll) {
						await ViewModel.ExportPp2Async(fs, -1, default(DateTime), default(DateTime));
					}
					else {
						await ViewModel.SaveAsync(fs);
					}
				}
				finally
				{
					await fs.DisposeAsync();
					loadingSheet.CancelToken.Cancel();
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception throwable) {
				ExceptionReporter.Instance.ShowException(throwable, false, Window, null, null);
			}
		}

		public async void GetSession()
		{
			try {
				ExportTimeRange exportRange = new ExportTimeRange();
				DateTime boundary = ((GraphViewModel)ViewModel).GraphState.GetViewStart();
				exportRange.SetStart(boundary.Ticks);
				boundary = ((GraphViewModel)ViewModel).GraphState.GetViewEnd();
				exportRange.SetEnd(boundary.Ticks);
				TextExportDialog.ExportOptions results = await TextExportDialog.ShowAsync(Window, exportRange);
				AlertRequest savePanel = new AlertRequest(LocalizationResources.Strings.TextFileExportSaveDialogTitle, ViewModel.GetTargetHost().PreferredName, new string[1] { StringCache.CachedString995() });
				string resultPath = await savePanel.ShowAsync();
				using (FileStream stream = new FileStream(resultPath, File.Exists(resultPath) ? FileMode.Truncate : FileMode.Create)) {
					if (!results.IsRangeLimited()) {
						IDateTimeRange actualRange = ViewModel.GetDataRange();
						exportRange.SetStart(actualRange.Start.Ticks);
						exportRange.SetEnd(actualRange.End.Ticks);
					}
					await ViewModel.ExportTextAsync(stream, results.GetSelectedHosts(), results.GetFormat(), exportRange.GetStart(), exportRange.GetEnd());
				}
			}
			catch (OperationCanceledException) {
			}
		}

		public override void RefreshContent()
		{
			string text = ViewModel.GetGridData().BuildReport(null);
			PasteboardHelper.SetPasteboardString(NSPasteboard.GeneralPasteboard, text);
		}

		private Task OnCollectorStatusChanged(ICollectorStatusEventArgs args)
		{
			BeginInvokeOnMainThread(delegate {
				if (args.NewStatus == CollectorStatus.Closed) {
					Close();
					return;
				}
				UpdateWindowTitle();
				string address = ViewModel.GetTargetAddress() == null ? string.Empty : ViewModel.GetTargetAddress().ToString();
				base.GetControlPanel().SetTarget(ViewModel.GetTargetName() ?? string.Empty, address);
				base.GetControlPanel().SetRunning(args.NewStatus == CollectorStatus.Running);
				base.GetControlPanel().GetShareButton().Menu.GetExportImageItem().Enabled = true;
				base.GetControlPanel().GetShareButton().Menu.GetExportTextItem().Enabled = true;
				base.GetControlPanel().GetShareButton().Menu.GetEmailItem().Enabled = true;
				base.GetControlPanel().SetInterval(((GraphViewModel)ViewModel).GetTraceInterval());
				base.ApplyClientConfiguration();
				if (args.NewStatus == CollectorStatus.Running) {
					base.AddTargetHistory(TargetSpec.Parse(ViewModel.GetTargetName(), false));
				}
			});
			return Task.CompletedTask;
		}

		private void OnPersistenceModeChanged(SessionPersistenceMode persistenceMode)
		{
			BeginInvokeOnMainThread(delegate {
				base.GetControlPanel().SetPersistenceMode(persistenceMode);
			});
		}

		private void OnFocusChanged()
		{
			BeginInvokeOnMainThread(new Action(ApplyFocusChange));
		}

		private async Task OnConfigurationChanged(IConfigurationChangedArgs args)
		{
			BeginInvokeOnMainThread(new Action(ReapplyClientConfiguration));
			await InitializeAsync();
		}

		private Task OnTraceIntervalChanged(ITraceIntervalChangedArgs args)
		{
			BeginInvokeOnMainThread(delegate {
				base.GetControlPanel().SetInterval(args.Interval);
			});
			return Task.CompletedTask;
		}

		private void OnRoundTripChanged()
		{
			BeginInvokeOnMainThread(new Action(UpdateRoundTripRow));
		}

		private void OnRowsUpdated(int rowId, Dictionary<int, TraceRow> rows, float progress, bool isComplete)
		{
			BeginInvokeOnMainThread(delegate {
				base.GetTraceTable().UpdateRows(rowId, rows, progress);
				foreach (KeyValuePair<int, TraceRow> row in rows) {
					if (row.Value.GetHost().HostID == ViewModel.GetTargetHost().HostID && Window.Title != ViewModel.GetTargetHost().PreferredName) {
						Window.Title = ViewModel.GetTargetHost().PreferredName;
					}
					AxisTickCalculator timelineHost = ((GraphViewModel)ViewModel).GetTimeline().GetTrace(row.Value.GetHost());
					if (timelineHost != null && timelineHost.GetLabel() != row.Value.GetLabel()) {
						timelineHost.SetLabel(row.Value.GetLabel());
					}
				}
			});
		}

		public override string GetTitle()
		{
			return ViewModel.GetTargetHost().PreferredName;
		}

		private IHost GetTargetHost()
		{
			return ViewModel.GetTargetHost();
		}

		private void DispatchToMainThread(Action action, TimeSpan delay)
		{
			BeginInvokeOnMainThread(action);
		}

		private async Task ApplyDefaultTraceIntervalAsync()
		{
			await ((GraphViewModel)ViewModel).SetTraceIntervalAsync(AppDelegate.GetGlobalSettings().DefaultTraceInterval);
		}

		private void InitializeTimeSlider()
		{
			if (Window.ContentView?.TimeSliderView != null) {
				if (ViewModel.IsImported()) {
					IDateTimeRange dataRange = ViewModel.GetDataRange();
					Window.ContentView.TimeSliderView.MaxValue = dataRange.End.ToUnixTime();
					Window.ContentView.TimeSliderView.DoubleValue = dataRange.End.ToUnixTime();
					NSSlider slider = Window.ContentView.TimeSliderView;
					DateTime start = dataRange.Start;
					slider.MinValue = start.AddMilliseconds(base.GetConfiguration().GetGraphedPeriod().TotalMilliseconds).ToUnixTime();
					return;
				}
				Window.ContentView.TimeSliderView.MaxValue = DateTime.UtcNow.ToUnixTime();
				Window.ContentView.TimeSliderView.DoubleValue = Window.ContentView.TimeSliderView.MaxValue;
				Window.ContentView.TimeSliderView.MinValue = 0d;
			}
		}

		private void UpdateTimeSliderVisibility()
		{
			if (((GraphViewModel)ViewModel).GetTimeline().HasHosts()) {
				bool isHidden = Window.ContentView.TimeSliderView.Hidden;
				bool hasNoRange = base.GetConfiguration().GetViewTime() == DateTime.MinValue || base.GetConfiguration().GetDataStart() == DateTime.MinValue;
				if (hasNoRange & isHidden) {
					return;
				}
				bool isRestricted = LicenseUtility.IsRestricted(AppDelegate.GetLicense().GetEdition());
				DateTime dataStart = base.GetConfiguration().GetDataStart() != DateTime.MinValue ? base.GetConfiguration().GetDataStart() : DateTime.UtcNow;
				TimeSpan graphedPeriod = base.GetConfiguration().GetGraphedPeriod();
				long margin = (long)(graphedPeriod.Ticks * 0.21f);
				DateTime viewTime = base.GetConfiguration().GetViewTime();
				bool hide = viewTime.Subtract(dataStart.AddTicks(-margin)) < base.GetConfiguration().GetGraphedPeriod() | isRestricted;
				if (hide == isHidden) {
					return;
				}
				try {
					Window.ContentView.TimeSliderView.Hidden = hide;
				}
				catch (ArgumentOutOfRangeException) {
					Window.ContentView.TimeSliderView.Hidden = true;
				}
				Window.ContentViewController.GetTimeGraphController().Relayout();
				return;
			}
			Window.ContentView.TimeSliderView.Hidden = true;
		}

		private void UpdateTimeSliderRange()
		{
			DateTime dataStart = base.GetConfiguration().GetDataStart() != DateTime.MinValue ? base.GetConfiguration().GetDataStart() : DateTime.UtcNow;
			DateTime dataEnd = base.GetConfiguration().GetDataEnd() != DateTime.MinValue ? base.GetConfiguration().GetDataEnd() : DateTime.UtcNow;
			Window.ContentView.TimeSliderView.MaxValue = dataEnd.ToUnixTime();
			TimeSpan graphedPeriod = base.GetConfiguration().GetGraphedPeriod();
			long margin = (long)(graphedPeriod.Ticks * 0.2f);
			try {
				NSSlider slider = Window.ContentView.TimeSliderView;
				DateTime minimum = dataStart.AddTicks(-margin);
				graphedPeriod = base.GetConfiguration().GetGraphedPeriod();
				slider.MinValue = minimum.AddMilliseconds(graphedPeriod.TotalMilliseconds).ToUnixTime();
			}
			catch (ArgumentOutOfRangeException) {
				Window.ContentView.TimeSliderView.MinValue = dataStart.ToUnixTime();
			}
			Window.ContentView.TimeSliderView.DoubleValue = base.GetConfiguration().GetViewTime().ToUnixTime();
			this.RefreshTimeSliderVisibility();
		}

		private void UpdateTargetHostDisplay()
		{
			string address = ViewModel.GetTargetAddress() == null ? string.Empty : ViewModel.GetTargetAddress().ToString();
			base.GetControlPanel().SetTarget(ViewModel.GetTargetName() ?? string.Empty, address);
			GridRow targetHostRow = base.GetTraceTable().GetTargetHostRow();
			if (targetHostRow != null && targetHostRow.RowItem() != null) {
				targetHostRow.RowItem().SetTargetAddress(ViewModel.GetTargetAddress());
				targetHostRow.ButtonCellAccessor()?.Refresh(targetHostRow.RowItem());
			}
			GridRowView roundTripRow = base.GetTraceTable().GetRoundTripRow();
			if (roundTripRow != null && roundTripRow.RowItem() != null) {
				roundTripRow.RowItem().SetTargetAddress(ViewModel.GetTargetAddress());
				roundTripRow.RefreshCells(roundTripRow.RowItem());
			}
		}

		private void ApplyFocusChange()
		{
			if (!this.EnsureHostAllowed(ViewModel.GetTargetHost(), ViewModel.GetSessionKey())) {
				return;
			}
			if (AppDelegate.GetLicenseManager().GetCurrent().IsFreeMode()) {
				((GraphViewModel)ViewModel).GraphState.SetFocusMode(GraphTabViewModel.FocusMode.BestForCatchingProblems);
				base.ShowHistoryNag();
			}
			if (base.GetConfiguration().GetFocusMode() == GraphTabViewModel.FocusMode.Fixed) {
				Window.ContentView.TimeSliderView.DoubleValue = Window.ContentView.TimeSliderView.MaxValue;
			}
		}

		private void ReapplyClientConfiguration()
		{
			base.ApplyClientConfiguration();
		}

		private void UpdateRoundTripRow()
		{
			base.GetTraceTable().GetRoundTripRow().SetValueText(base.GetConfiguration().GetLatencyText(ViewModel.GetProcessedRunCount()));
		}

		private enum RowSelectionMode
		{
			None = 0,
			Single = 1,
			Multiple = 2
		}
	}
}
