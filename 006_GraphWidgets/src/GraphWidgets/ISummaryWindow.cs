/*
 * Controller for a summary window that joins a summary view model to a multi-select trace table.
 * It turns row selections and context-menu actions into collector operations (close, restart,
 * reopen, resume, remove, open), and turns view-model notifications back into added, refreshed or
 * reordered rows and into title and target-count updates. The constructor subscribes handlers to
 * the summary, table, context menu and tab controller, and OnBeforeClose removes the same
 * handlers, so the two lists must stay in step. View-model callbacks are passed to the main thread
 * through BeginInvokeOnMainThread. Reorders go through a 1000 ms throttle and an interlocked flag.
 * Layout is saved to and restored from SummaryWindowDetails, where a focus period of -1 or -2
 * encodes the Max or View mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using IxdaRex.Mac;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.ViewModel;
using AppShell;
using TraceWindows;
using Callbacks;
using App.StringTables;
using a;
using c;
using D;
using HostEntry = Sessions.ProxyConnection;
using SummaryChangedArgs = Sessions.PathTraceUpdate;
using SummaryChangedHandler = CacheEntries.HostAddedHandler;
using CollectorChangedHandler = CacheEntries.CompletionHandler;
using ViewModelCallback = App.Common.ObjectHandler;
using TraceTarget = Events.HostInfo;
using ScanException = TraceWindows.ScanException;
using InvalidTargetException = TraceWindows.TraceTargetException;

namespace GraphWidgets
{
    public partial class ISummaryWindow : TraceWindowController2
    {
        /// <summary>
        /// Order matters here: the view model is built before base.Initialize and before the
        /// context menu reads ViewModel.f(), and LoadRows runs last so rows are added to a table
        /// whose handlers are already attached. Multiple selection is enabled because every menu
        /// action loops over all selected rows.
        /// </summary>
        public ISummaryWindow(ISummary summary)
        {
            this.summary = summary;
            // Each subscription made here is undone in OnBeforeClose with a new delegate over the
            // same method and target; delegate equality by target and method is what lets those
            // removals match.
            this.summary.A(new SummaryChangedHandler(this.OnSummaryChanged));
            this.InitializeViewModel();
            base.Initialize(GridType.Summary);
            base.GetTraceTable().AllowsMultipleSelection = true;
            base.GetTraceTable().RowSelectionChanged += new TraceGridTableView.RowSelectionChangedDelegate(this.OnRowSelectionChanged);
            base.GetTraceTable().SortRequest += new TraceGridTableView.SortRequestDelegate(this.OnSortRequested);
            base.GetTraceTable().OpenTargetWindowRequest += new Action<TraceRow>(this.OpenTraceWindowForRow);
            // The table's GetSelectedTableRows method group is passed, not a list, so the menu
            // gets the selection current at each call rather than a snapshot taken now.
            this.rowContextMenu = new RowContextMenu(new ItemListProvider(base.GetTraceTable().GetSelectedTableRows), base.GetHostSettings());
            this.rowContextMenu.E().Activated += new EventHandler(this.OnOpenTraceActivated);
            this.rowContextMenu.B().Activated += new EventHandler(this.OnResumeActivated);
            this.rowContextMenu.b().Activated += new EventHandler(this.OnReopenActivated);
            this.rowContextMenu.C().Activated += new EventHandler(this.OnStartActivated);
            this.rowContextMenu.a().Activated += new EventHandler(this.OnRemoveActivated);
            this.rowContextMenu.c().Activated += new EventHandler(this.OnRestartActivated);
            this.rowContextMenu.D().Activated += new EventHandler(this.OnShowTimeGraphsActivated);
            this.rowContextMenu.d().Activated += new EventHandler(this.OnFindActivated);
            this.rowContextMenu.A(this.ViewModel.f());
            base.GetTraceTable().SetRowContextMenu(this.rowContextMenu);
            base.GetTabController().A(false);
            base.GetTabController().bYC = false;
            // Registered here and removed in OnBeforeClose; the tab controller calls it with a
            // target name and host ID to select the matching row.
            base.GetTabController().A(new ProgressHandler(this.SelectRowForHost));
            base.SetRefreshing(false);
            this.UpdateTitle();
            this.LoadRows();
        }

        /// <summary>
        /// The view model is not held in a field of this class; it lives in the base class's
        /// session slot, and this property casts it in both directions. The getter throws
        /// InvalidCastException if the session holds any other GraphViewModel type.
        /// </summary>
        [ObfuscationAttribute(Exclude = true)]
        public SummaryViewModel ViewModel
        {
            get => (SummaryViewModel)base.GetSession();
            set => base.SetSession((GraphViewModel)value);
        }

        /// <summary>
        /// Mirrors the constructor and InitializeViewModel by removing every handler they attached,
        /// then lets the base class finish closing. The view-model removals are skipped when
        /// ViewModel is null.
        /// </summary>
        protected override void OnBeforeClose()
        {
            this.summary.a(new SummaryChangedHandler(this.OnSummaryChanged));
            base.GetTraceTable().RowSelectionChanged -= new TraceGridTableView.RowSelectionChangedDelegate(this.OnRowSelectionChanged);
            base.GetTraceTable().SortRequest -= new TraceGridTableView.SortRequestDelegate(this.OnSortRequested);
            base.GetTraceTable().OpenTargetWindowRequest -= new Action<TraceRow>(this.OpenTraceWindowForRow);
            this.rowContextMenu.E().Activated -= new EventHandler(this.OnOpenTraceActivated);
            this.rowContextMenu.B().Activated -= new EventHandler(this.OnResumeActivated);
            this.rowContextMenu.b().Activated -= new EventHandler(this.OnReopenActivated);
            this.rowContextMenu.C().Activated -= new EventHandler(this.OnStartActivated);
            this.rowContextMenu.a().Activated -= new EventHandler(this.OnRemoveActivated);
            this.rowContextMenu.c().Activated -= new EventHandler(this.OnRestartActivated);
            this.rowContextMenu.D().Activated -= new EventHandler(this.OnShowTimeGraphsActivated);
            this.rowContextMenu.d().Activated -= new EventHandler(this.OnFindActivated);
            base.GetTabController().a(new ProgressHandler(this.SelectRowForHost));
            if (this.ViewModel != null)
            {
                this.ViewModel.CP.e(new Action(this.ScheduleRoundTripUpdate));
                this.ViewModel.a(new CollectorChangedHandler(this.OnCollectorChanged));
                // Removal needs the same throttled delegate instance that was registered, which is
                // why it is kept in a field. Setting the field to null afterwards keeps a second
                // close from trying to remove it again.
                if (this.reorderThrottle != null)
                {
                    this.ViewModel.a(new ViewModelCallback(this.reorderThrottle.Invoke));
                    this.reorderThrottle = null;
                }
                this.ViewModel.a(new SummaryViewModel.ViewModelRowHandler(this.OnRowsChanged));
                this.ViewModel.a(new Func<IConfigurationChangedArgs, Task>(this.OnConfigurationChanged));
            }
            base.OnBeforeClose();
        }

        /// <summary>
        /// Finds the first row whose RowItem matches both targetName (through i().C()) and hostId,
        /// then selects it without extending the selection. When no row matches, IndexOf yields -1
        /// and that value is passed to SelectRow unchanged.
        /// </summary>
        private void SelectRowForHost(string targetName, int hostId)
        {
            var entries = this.ViewModel.C();
            GridRow row = base.GetTraceTable().Rows.FirstOrDefault((GridRow t) => t.RowItem().i().C() == targetName && t.RowItem().A().HostID == hostId);
            var num = base.GetTraceTable().Rows.IndexOf(row);
            base.GetTraceTable().SelectRow(num, false);
        }

        /// <summary>
        /// Builds the view model from application services and this window's displaySettings. It
        /// hands the view model the main-thread dispatcher, the per-row change handler and the
        /// max-latency callback, and sets up CP. H() is called only after every handler is
        /// attached.
        /// </summary>
        private void InitializeViewModel()
        {
            this.ViewModel = new SummaryViewModel(AppDelegate.PingServer, this.summary, displaySettings, AppDelegate.GetGeneralSettings, AppDelegate.TertiaryHolder2, AppDelegate.CurrentLicense.D());
            this.ViewModel.A(new SummaryViewModel.ViewModelMainThreadHandler(this.BeginInvokeOnMainThread), new SummaryViewModel.ViewModelSettingHandler(this.OnSummaryRowChanged), new Action(this.UpdateMaxLatency));
            this.ViewModel.CP.A(true);
            this.ViewModel.CP.a(GraphTabViewModel.FocusMode.BestForCatchingProblems);
            this.ViewModel.CP.a(displaySettings.FocusPeriod);
            this.ViewModel.CP.A(displaySettings.GraphPeriod);
            this.ViewModel.CP.E(new Action(this.ScheduleRoundTripUpdate));
            this.ViewModel.A(new CollectorChangedHandler(this.OnCollectorChanged));
            // Reorder requests from the view model go through Throttler with a 1000 ms span before
            // reaching OnReorderRequested. The wrapped delegate is stored because OnBeforeClose
            // must unregister this exact instance's Invoke.
            this.reorderThrottle = global::A.Throttler.A<object>(TimeSpan.FromMilliseconds(1000.0), new Action<object>(this.OnReorderRequested));
            this.ViewModel.A(new ViewModelCallback(this.reorderThrottle.Invoke));
            this.ViewModel.A(new SummaryViewModel.ViewModelRowHandler(this.OnRowsChanged));
            this.ViewModel.A(new Func<IConfigurationChangedArgs, Task>(this.OnConfigurationChanged));
            this.ViewModel.H();
        }

        /// <summary>
        /// The collector name pair is not used; any change only triggers a title refresh, which
        /// UpdateTitle moves to the main thread.
        /// </summary>
        private Task OnCollectorChanged(string oldName, string newName)
        {
            this.UpdateTitle();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The summary is loaded on the thread pool, and the code after the await continues on the
        /// caller's synchronization context. Each entry's DA gets its time-graph flag from host
        /// settings before its row is added, and the new row is stored in entry.DB so that
        /// OnSummaryRowChanged can find it later.
        /// </summary>
        private async void LoadRows()
        {
            await Task.Run(async () => await this.LoadSummaryAsync());
            var entries = this.ViewModel.C();
            foreach (var entry in entries)
            {
                entry.DA.b(base.GetHostSettings().a(entry.Da.HostID, entry.a()));
                var row = base.GetTraceTable().AddRow(entry.DA, this.ViewModel.oR);
                entry.DB = row;
            }

            // Called once, only after every entry has a row.
            this.ViewModel.L();
        }

        /// <summary>
        /// Copies the display settings of the server's default configuration into displaySettings
        /// and relaunches layout. If that configuration ID has no stored configuration, an error
        /// dialog names the ID and the settings stay as they were. All the work is synchronous, so
        /// the returned task is already complete.
        /// </summary>
        public override Task InitializeAsync()
        {
            var curConfigID = AppDelegate.PingServer.GetDefaultConfigID();
            var configs = AppDelegate.Storage2.GetClientSettings().Configurations;
            var config = AppDelegate.Storage2.GetClientConfiguration(curConfigID);
            if (config != null)
            {
                this.displaySettings.CopyFrom(config.DisplaySettings);
                base.RefreshLayout();
            }
            else
            {
                ExceptionReporter.Instance.ShowErrorDialog(new Exception(StringCache.GetString740() + curConfigID));
            }
            base.GetTabController().c();
            return Task.CompletedTask;
        }

        protected override bool IsMenuEnabled()
        {
            // Menu commands are enabled only when at least one non-empty row is selected.
            return base.GetTraceTable().GetSelectedRowsNonEmpty().Count > 0;
        }

        /// <summary>
        /// The toolbar button does the same as the context menu's Restart item.
        /// </summary>
        protected override void HandleToolbarAction(object sender, EventArgs e)
        {
            this.RestartSelectedCollectors();
        }

        /// <summary>
        /// Because this is async void, errors from closing collectors would otherwise escape; they
        /// are caught and shown in a dialog.
        /// </summary>
        protected override async void HandleRefreshAction(object sender, EventArgs e)
        {
            try
            {
                await this.GetTraceGrid();
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Grouping the selected rows by i() and keeping the keys gives each distinct non-null
        /// collector once, so two rows that share a collector close it only once.
        /// </summary>
        public new async Task GetTraceGrid()
        {
            var collectors = (from t in base.GetTraceTable().GetSelectedRowsNonEmpty()
                              group t by t.i() into t
                              select t.Key into t
                              where t != null
                              select t).ToList();
            // When any selected collector has a non-empty c() value, nothing is closed unless
            // ConfirmQuit returns true.
            if (collectors.Any((ICollector t) => !string.IsNullOrEmpty(t.c())) &&
                !AppDelegate.Instance.ConfirmQuit())
            {
                return;
            }
            // Collectors are closed one after another. A failure is reported and the loop moves on
            // to the next collector.
            foreach (ICollector collector in collectors)
            {
                try
                {
                    await collector.CloseAsync(false);
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Instance.ShowErrorDialog(ex);
                }
            }
        }

        /// <summary>
        /// Does nothing when the license's C() check fails. Otherwise it restarts each distinct
        /// selected collector in turn, reporting each failure on its own so one bad target does not
        /// stop the rest.
        /// </summary>
        private async void RestartSelectedCollectors()
        {
            if (!AppDelegate.CurrentLicense.C())
            {
                return;
            }
            var collectors = (from t in base.GetTraceTable().GetSelectedRowsNonEmpty()
                              group t by t.i() into t
                              select t.Key into t
                              where t != null
                              select t).ToList();
            foreach (ICollector collector in collectors)
            {
                try
                {
                    await this.RestartCollectorAsync(collector);
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Instance.ShowErrorDialog(ex);
                }
            }
        }

        /// <summary>
        /// Reads the configuration ID, trace interval, original target text and persistence mode
        /// from the old collector before CloseAsync, because they cannot be read from it once it is
        /// closed and are passed on to its replacement.
        /// </summary>
        private async Task RestartCollectorAsync(ICollector collector)
        {
            var configurationId = await collector.GetConfigurationIDAsync();
            var traceInterval = await collector.GetTraceIntervalAsync();
            var targetWithAlias = collector.GetOriginalTargetWithAlias();
            var persistenceMode = await collector.GetPersistenceModeAsync();
            await collector.CloseAsync(false);
            TraceTarget target;
            try
            {
                // The target text is parsed again. On a ScanException the old collector is already
                // closed and no replacement is created; only a warning is shown.
                target = TraceTarget.A(targetWithAlias, false);
            }
            catch (ScanException ex)
            {
                await AlertPresenter.A(base.Window, LocalizationResources.Strings.InvalidTraceTarget, ex.Message, NSAlertStyle.Warning);
                return;
            }
            try
            {
                IPAddress address = await base.ResolveAddressAsync(target);
                // The replacement starts with the old configuration and interval. The persistence
                // mode is copied only when the view model actually returns a collector.
                var newCollector = await this.ViewModel.A(targetWithAlias, target.b(), address, configurationId, traceInterval, true);
                if (newCollector != null)
                {
                    await newCollector.SetPersistenceModeAsync(persistenceMode);
                }
            }
            catch (InvalidTargetException ex)
            {
                await AlertPresenter.A(base.Window, LocalizationResources.Strings.InvalidTraceTarget, ex.Message, NSAlertStyle.Warning);
            }
        }

        /// <summary>
        /// Opens the grid's search window; no row state is involved.
        /// </summary>
        private void OnFindActivated(object sender, EventArgs e)
        {
            base.GetTraceGrid().ShowSearchWindow();
        }

        private async void OnReopenActivated(object sender, EventArgs e)
        {
            try
            {
                // The selection is captured on the calling thread so the background loop only
                // works with these row objects and never reads the table.
                var selectedItems = base.GetTraceTable().GetSelectedRows();
                await Task.Run(async () =>
                {
                    foreach (var row in selectedItems)
                    {
                        // Only rows whose collector status is Active are reopened; the others are
                        // skipped silently.
                        if (await row.i().GetStatusAsync() != CollectorStatus.Running)
                        {
                            continue;
                        }
                        // Entries are found by collector name and host ID; a row with no matching
                        // entry is skipped.
                        var entry = this.ViewModel.B(row.i().C(), row.A().HostID);
                        if (entry != null)
                        {
                            await this.ViewModel.B(entry);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Only rows for which M() is true add their host-settings axis to the tab controller's bYB
        /// list. However, bYC and NeedsLayout are set for every graph row. With no graph rows,
        /// nothing changes.
        /// </summary>
        private void OnShowTimeGraphsActivated(object sender, EventArgs e)
        {
            if (base.GetTraceTable().GetTraceGraphRows().Any<TraceRow>())
            {
                foreach (TraceRow item in base.GetTraceTable().GetTraceGraphRows())
                {
                    if (item.M())
                    {
                        base.GetTabController().bYB.Add(base.GetHostSettings().A(item.A()));
                    }
                    base.GetTabController().bYC = true;
                    base.GetSummaryView().NeedsLayout = true;
                }
            }
        }

        /// <summary>
        /// Removal runs on the thread pool, and RemoveSelectedRowsAsync reads the selection itself
        /// there. Errors come back through the await and are shown in a dialog.
        /// </summary>
        private async void OnRemoveActivated(object sender, EventArgs e)
        {
            try
            {
                await Task.Run(new Func<Task>(this.RemoveSelectedRowsAsync));
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        private async void OnResumeActivated(object sender, EventArgs e)
        {
            try
            {
                var selectedItems = base.GetTraceTable().GetSelectedRows();
                // Uses the same rule as GetTraceGrid: when any selected collector has a non-empty
                // c() value, resuming needs ConfirmQuit to return true.
                if (selectedItems.Any((TraceRow t) => !string.IsNullOrEmpty(t.i().c())) &&
                    !AppDelegate.Instance.ConfirmQuit())
                {
                    return;
                }
                await Task.Run(async () =>
                {
                    foreach (var row in selectedItems)
                    {
                        var entry = this.ViewModel.B(row.i().C(), row.A().HostID);
                        if (entry != null)
                        {
                            await this.ViewModel.b(entry);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Opens one trace window per selected row that has an entry, one after another. The try
        /// block wraps the whole loop, so the first failure stops the remaining rows.
        /// </summary>
        private async void OnOpenTraceActivated(object sender, EventArgs e)
        {
            try
            {
                foreach (var row in base.GetTraceTable().GetSelectedRows())
                {
                    var entry = this.ViewModel.B(row.i().C(), row.A().HostID);
                    if (entry != null)
                    {
                        await AppDelegate.OpenTraceWindowAsync(entry.B(), null, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        private void OnRestartActivated(object sender, EventArgs e)
        {
            this.RestartSelectedCollectors();
        }

        /// <summary>
        /// Posts ApplyTitle to the main thread so the window title is only set there, whatever
        /// thread raised the change.
        /// </summary>
        private void UpdateTitle()
        {
            this.BeginInvokeOnMainThread(new Action(this.ApplyTitle));
        }

        /// <summary>
        /// The table does not sort itself; the column and direction are passed to the view model.
        /// </summary>
        private void OnSortRequested(ColumnDef column, bool ascending)
        {
            this.ViewModel.A(column, ascending);
        }

        /// <summary>
        /// Registered with CP in InitializeViewModel and removed in OnBeforeClose; it only defers
        /// the round-trip row refresh to the main thread.
        /// </summary>
        private void ScheduleRoundTripUpdate()
        {
            this.BeginInvokeOnMainThread(new Action(this.UpdateRoundTripRow));
        }

        /// <summary>
        /// CompareExchange sets pendingReorder from 0 to 1 only when it is 0, so only the first
        /// request queues ReorderRows and later ones are dropped until ReorderRows decrements the
        /// flag. For example, three throttled requests that arrive before the main thread runs give
        /// a single reorder pass.
        /// </summary>
        private void OnReorderRequested(object state)
        {
            if (Interlocked.CompareExchange(ref this.pendingReorder, 1, 0) == 0)
            {
                this.BeginInvokeOnMainThread(new Action(this.ReorderRows));
            }
        }

        /// <summary>
        /// The configuration change is handled on the main thread by re-reading the selection and
        /// display settings.
        /// </summary>
        private Task OnConfigurationChanged(IConfigurationChangedArgs args)
        {
            this.BeginInvokeOnMainThread(new Action(this.ReloadSelectionState));
            return Task.CompletedTask;
        }

        private void ApplyTitle()
        {
            this.Window.Title = this.ViewModel.G();
        }

        private void UpdateRoundTripRow()
        {
            GridRowView roundTripRow = base.GetTraceTable().GetRoundTripRow();
            // The round-trip row text comes from the current configuration's C(), called with
            // default(DateTime).
            roundTripRow.SetValueText(base.GetConfiguration().C(default(DateTime)));
        }

        /// <summary>
        /// Moves table rows into the view model's entry order by walking each slot i and swapping
        /// into it the row that holds entry i's DA. For example, rows [X,Y,Z] with entries [Z,X,Y]:
        /// at i=0, Z sits at 2, giving [Z,Y,X]; at i=1, X sits at 2, giving [Z,X,Y]; at i=2, Y is
        /// already in place.
        /// </summary>
        private void ReorderRows()
        {
            var rowsByItem = base.GetTraceTable().Rows.ToDictionary(t => t.RowItem(), t => t);
            var entries = this.ViewModel.C();
            // The selection is saved before ReloadData and DeselectAll clear it. It is keyed by
            // GridRow, so after the rows move it is restored by row identity, not by old index.
            var selection = base.GetTraceTable().GetRowSelectionDict();
            for (int i = 0; i < entries.Count; i++)
            {
                var index = base.GetTraceTable().Rows.IndexOf(rowsByItem[entries[i].DA]);
                if (index >= 0 && index != i)
                {
                    var rows = base.GetTraceTable().Rows;
                    GridRow current = rows[i];
                    GridRow other = rows[index];
                    rows[index] = current;
                    rows[i] = other;
                }
            }

            base.GetTraceTable().ReloadData();
            var selectedIndexes = new List<int>();
            // DeselectAll comes after ReloadData, and the saved rows' new positions are then
            // collected so they can be selected again in a single call.
            base.GetTraceTable().DeselectAll(this);
            for (int j = 0; j < base.GetTraceTable().Rows.Count; j++)
            {
                var key = base.GetTraceTable().Rows[j];
                var isSelected = selection.ContainsKey(key);
                if (isSelected)
                {
                    selectedIndexes.Add(j);
                }
            }
            if (selectedIndexes.Any<int>())
            {
                base.SetRefreshing(true);
                base.GetTraceTable().SelectRows(NSIndexSet.FromArray(selectedIndexes.ToArray()), true);
            }
            // Resets the flag to 0 so the next throttled request can queue another pass.
            Interlocked.Decrement(ref this.pendingReorder);
        }

        /// <summary>
        /// Re-runs selection handling to refresh the control panel's interval and configuration,
        /// then reloads display settings. InitializeAsync's task is not awaited, but all of its
        /// work finishes before it returns.
        /// </summary>
        private void ReloadSelectionState()
        {
            this.OnRowSelectionChanged(base.GetTraceTable().GetSelectedRows());
            this.InitializeAsync();
        }

        /// <summary>
        /// Builds the layout snapshot that RestoreWindowDetailsAsync reads back. It returns null on
        /// any exception: silently when ExceptionPolicy.A accepts the exception, and after an error
        /// dialog otherwise.
        /// </summary>
        public new SummaryWindowDetails GetTitlebarAccessory()
        {
            SummaryWindowDetails result;
            try
            {
                this.Window.ContentViewController.d();
                SummaryWindowDetails o = new SummaryWindowDetails();
                o.SplitterBarLocation = this.Window.ContentView.TimeGraphSplitterSize;
                o.WindowPosition = RectExtensions.ToSeldevelRect(base.Window.Frame);
                // The clamp's return value is not used here, unlike in RestoreWindowDetailsAsync,
                // where the clamped rect is the one applied.
                AppDelegate.ClampRectToMinimumSize(o.WindowPosition);
                o.ColumnDisplayStates = base.GetTraceTable().GetColumnDisplayStates();
                o.IsAllTargets = this.ViewModel.f();
                o.SummaryUniqueID = this.ViewModel.g();
                o.TraceInterval = base.GetControlPanel().g().TotalMilliseconds;
                o.TimeGraphViewPeriod = base.GetConfiguration().E();
                // Focus mode is stored in one number: Max as -1, View as -2, and otherwise the
                // period in milliseconds. For example, a 10-minute period is saved as 600000.
                if (base.GetConfiguration().a() == GraphTabViewModel.FocusMode.BestForCatchingProblems)
                {
                    o.FocusPeriod = -1.0;
                }
                else if (base.GetConfiguration().a() == GraphTabViewModel.FocusMode.Fit)
                {
                    o.FocusPeriod = -2.0;
                }
                else
                {
                    o.FocusPeriod = base.GetConfiguration().G().TotalMilliseconds;
                }
                var array = this.ViewModel.C();
                foreach (HostEntry target in array)
                {
                    // Only entries whose collector is not Inactive are saved, each keyed by host
                    // ID and session ID, with its current time-graph flag from host settings.
                    if (target.A().GetStatus() != CollectorStatus.Closed)
                    {
                        var item = new SummaryHostDetails();
                        item.HostID = target.Da.HostID;
                        item.SessionID = target.B();
                        item.ShowTimeGraph = base.GetHostSettings().a(target.Da.HostID, target.a());
                        o.Items.Add(item);
                    }
                }
                result = o;
            }
            catch (Exception ex) when (global::C.ExceptionPolicy.A(ex))
            {
                result = null;
            }
            catch (Exception ex2)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex2);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Applies a snapshot made by GetTitlebarAccessory: frame, splitter, columns, focus mode,
        /// view period, trace interval and time graphs, then refreshes the target count.
        /// </summary>
        public async Task RestoreWindowDetailsAsync(SummaryWindowDetails value)
        {
            var rect = RectExtensions.ToCGRect(AppDelegate.ClampRectToMinimumSize(value.WindowPosition));
            base.Window.SetFrame(rect, true);
            // The hidden splitter size is set first and then copied to the visible size, so both
            // hold the saved location.
            this.Window.ContentView.HiddenTimeGraphSplitterSize = value.SplitterBarLocation;
            this.Window.ContentView.TimeGraphSplitterSize = this.Window.ContentView.HiddenTimeGraphSplitterSize;
            base.GetTraceTable().ApplyColumnDisplayStates(value.ColumnDisplayStates);
            // Decodes the focus period: a positive value selects Set with that many milliseconds,
            // -1 selects Max and -2 selects View. Zero or any other negative value leaves the
            // current mode as it is.
            if (value.FocusPeriod > 0.0)
            {
                TimeSpan focusPeriod = TimeSpan.FromMilliseconds(value.FocusPeriod);
                base.GetConfiguration().a(GraphTabViewModel.FocusMode.Fixed);
                base.GetConfiguration().B(focusPeriod);
            }
            else if (value.FocusPeriod == -1.0)
            {
                base.GetConfiguration().a(GraphTabViewModel.FocusMode.BestForCatchingProblems);
            }
            else if (value.FocusPeriod == -2.0)
            {
                base.GetConfiguration().a(GraphTabViewModel.FocusMode.Fit);
            }
            // A zero view period means none was saved, so the current period is kept.
            if (value.TimeGraphViewPeriod != default(TimeSpan))
            {
                base.GetConfiguration().A(value.TimeGraphViewPeriod);
            }
            // The interval is applied as it was saved, so a saved 0 becomes TimeSpan.Zero.
            base.GetControlPanel().a(TimeSpan.FromMilliseconds(value.TraceInterval));
            var array = this.ViewModel.C();
            foreach (SummaryHostDetails item in value.Items)
            {
                if (item.ShowTimeGraph)
                {
                    // A time graph is restored only for an entry with the same host ID and session
                    // ID, and only when host settings a(...) is still false for it, so restoring
                    // twice does not repeat the ViewModel.A call.
                    var target = array.FirstOrDefault(t => t.Da.HostID == item.HostID && t.B() == item.SessionID);
                    if (target != null && !base.GetHostSettings().a(target.Da.HostID, target.a()))
                    {
                        await this.ViewModel.A(target.Da.HostID, target.a());
                        target.DA.b(true);
                    }
                }
            }

            this.UpdateTargetCount();
        }

        public override void Reload()
        {
            // After the base reload, the control panel is synced to the current selection again.
            base.Reload();
            this.OnRowSelectionChanged(base.GetTraceTable().GetSelectedRows());
        }

        protected override async Task ConnectHostAsync(IHost host, string hostName)
        {
            // When host settings a(...) is true for this host and name, it goes to host settings
            // B; otherwise it goes to ViewModel.A.
            if (base.GetHostSettings().a(host.HostID, hostName))
            {
                base.GetHostSettings().B(host.HostID, hostName);
            }
            else
            {
                await this.ViewModel.A(host.HostID, hostName);
            }
        }

        private Task OnSummaryChanged(ISummaryChangedEventArgs arg)
        {
            this.UpdateTargetCount();
            return Task.CompletedTask;
        }

        private void OnRowsChanged(SummaryChangedArgs arg)
        {
            this.UpdateTargetCount();
        }

        /// <summary>
        /// ViewModel.A(ref count) both decides whether an update is needed and fills count, which
        /// the posted lambda reads later. The text depends on count: zero or less gives one string,
        /// exactly 1 another, and above 1 a format string filled with the count.
        /// </summary>
        private void UpdateTargetCount()
        {
            int count = 0;
            if (this.ViewModel.A(ref count))
            {
                this.BeginInvokeOnMainThread(
                    () =>
                    {
                        var text = StringCache.GetString033();
                        if (count <= 0)
                        {
                            text = StringCache.CachedString996();
                        }
                        else if (count == 1)
                        {
                            text = StringCache.CachedString997();
                        }
                        else if (count > 1)
                        {
                            text = string.Format(StringCache.CachedString998(), count);
                        }
                        // The table is checked again because the lambda runs later on the main
                        // thread.
                        if (base.GetTraceTable() != null)
                        {
                            base.GetTraceTable().GetRoundTripRow().SetSummaryText(text);
                        }
                    });
            }
        }

        protected override void OnReady()
        {
            // Adds the target typed in the control panel; blank or whitespace text is ignored.
            var text = base.GetControlPanel().b().A();
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            this.AddTarget(text);
        }

        /// <summary>
        /// Uses the same rule as OnReady: blank text adds nothing.
        /// </summary>
        protected override void OnTargetChanged(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            this.AddTarget(text);
        }

        /// <summary>
        /// Does nothing when the license's C() check fails. Parse errors and invalid targets show a
        /// warning; no other exception type is caught here.
        /// </summary>
        private async void AddTarget(string value)
        {
            if (!AppDelegate.CurrentLicense.C())
            {
                return;
            }
            TraceTarget parsedTarget;
            try
            {
                parsedTarget = TraceTarget.A(value, false);
            }
            catch (ScanException targetParseError)
            {
                await AlertPresenter.A(this.Window, LocalizationResources.Strings.InvalidTraceTarget, targetParseError.Message, NSAlertStyle.Warning);
                return;
            }
            try
            {
                var ip = await base.ResolveAddressAsync(parsedTarget);
                // The configuration comes from the view model's A(), or the server's default
                // configuration ID when that is null. The interval comes from the control panel.
                await this.ViewModel.A(value, parsedTarget.b(), ip, ((GraphViewModel)this.ViewModel).A() ?? AppDelegate.PingServer.GetDefaultConfigID(), base.GetControlPanel().g(), true);
                // The control panel's i() and the history entry run only after the target has been
                // added successfully.
                base.GetControlPanel().i();
                base.AddTargetHistory(parsedTarget);
            }
            catch (InvalidTargetException targetError)
            {
                await AlertPresenter.A(this.Window, LocalizationResources.Strings.InvalidTraceTarget, targetError.Message, NSAlertStyle.Warning);
            }
        }

        /// <summary>
        /// The address is already known, so there is no parsing or name resolution. Its string form
        /// is used as the target text, with null in place of the parsed value, and the interval
        /// comes from the view model's a() instead of the control panel.
        /// </summary>
        public async Task AddAddressTargetAsync(IPAddress e)
        {
            await this.ViewModel.A(e.ToString(), null, e, ((GraphViewModel)this.ViewModel).A() ?? AppDelegate.PingServer.GetDefaultConfigID(), ((GraphViewModel)this.ViewModel).a(), true);
        }

        /// <summary>
        /// First pass: each host-settings axis gets A(true) when some selected row's A() equals its
        /// C(), and A(false) otherwise, including when nothing is selected. Then, when there is a
        /// selection, the control panel shows one interval and one configuration, but only if all
        /// the selected rows agree on them.
        /// </summary>
        private async void OnRowSelectionChanged(IEnumerable<TraceRow> items)
        {
            try
            {
                var axes = base.GetHostSettings().G();

                foreach (var cfg in axes)
                {
                    if (items.Any())
                    {
                        if (items.Any(t => t.A() == cfg.C()))
                        {
                            cfg.A(true);
                        }
                        else
                        {
                            cfg.A(false);
                        }
                    }
                    else
                    {
                        cfg.A(false);
                    }
                }
                if (items.Any<TraceRow>())
                {
                    // The first row seeds both the candidate configuration ID and the candidate
                    // interval; each row, the first included, is then compared against them.
                    var confid = await items.First().i().GetConfigurationIDAsync();
                    TimeSpan? traceIntervalForConfig = new TimeSpan?(await items.First().i().GetTraceIntervalAsync());
                    base.GetControlPanel().A(items.First().i().D());
                    foreach (var row in items)
                    {
                        var axis = base.GetHostSettings().A(row.A());
                        if (axis != null)
                        {
                            axis.A(true);
                        }
                        var rowConfigId = await row.i().GetConfigurationIDAsync();
                        // Rows whose configuration ID is null take part in neither comparison.
                        if (rowConfigId != null)
                        {
                            var previousInterval = traceIntervalForConfig;
                            var rowInterval = await row.i().GetTraceIntervalAsync();
                            // Any row with a different interval clears the candidate for good. For
                            // example, rows at 2.5 s, 2.5 s and 5 s leave null, which the control
                            // panel shows as TimeSpan.Zero.
                            if (!previousInterval.HasValue || previousInterval.Value != rowInterval)
                            {
                                traceIntervalForConfig = null;
                            }
                            if (confid != rowConfigId)
                            {
                                confid = null;
                            }
                        }
                    }
                    if (traceIntervalForConfig == null)
                    {
                        // Zero stands for mixed intervals; ApplyTraceInterval returns early on
                        // Zero, so this display value is never written back to the rows.
                        base.GetControlPanel().a(TimeSpan.Zero);
                    }
                    else
                    {
                        base.GetControlPanel().a(traceIntervalForConfig.Value);
                    }
                    // The configuration is loaded and applied only when every compared row shares
                    // it.
                    if (confid != null)
                    {
                        await ((GraphViewModel)this.ViewModel).A(confid);
                        base.ApplyClientConfiguration();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Handles a request from the table for a single row; the lookup and opening match
        /// OnOpenTraceActivated.
        /// </summary>
        private async void OpenTraceWindowForRow(TraceRow target)
        {
            try
            {
                var entry = this.ViewModel.B(target.i().C(), target.A().HostID);
                if (entry != null)
                {
                    await AppDelegate.OpenTraceWindowAsync(entry.B(), null, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// After the base class applies the control panel value, that value is copied to every
        /// selected row's collector. Zero means mixed intervals and is never applied. The inner
        /// break makes the first failure stop the remaining rows.
        /// </summary>
        protected override async void ApplyTraceInterval()
        {
            try
            {
                base.ApplyTraceInterval();
                if (base.GetControlPanel().g() == TimeSpan.Zero)
                {
                    return;
                }
                foreach (var row in base.GetTraceTable().GetSelectedRows())
                {
                    try
                    {
                        await row.i().SetTraceIntervalAsync(((GraphViewModel)this.ViewModel).a());
                    }
                    catch (Exception ex)
                    {
                        ExceptionReporter.Instance.ShowErrorDialog(ex);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Applies the view model's current configuration to every selected row's collector, but
        /// only when the selected ID exists among the server's configurations; otherwise nothing is
        /// changed.
        /// </summary>
        protected override async void OnHostSelected(ConfigurationSelection selection)
        {
            try
            {
                base.OnHostSelected(selection);
                var configuration = ((IPingServerSettings)AppDelegate.PingServer).GetConfigurations().FirstOrDefault((IBaseConfiguration t) => t.ID == selection.a());
                if (configuration == null)
                {
                    return;
                }
                foreach (var row in base.GetTraceTable().GetSelectedRows())
                {
                    await row.i().SetConfigurationAsync(((GraphViewModel)this.ViewModel).A());
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Applies one view-model change to the table, choosing the branch by change type. The row
        /// is found through entry.DB, which LoadRows and the Added branch set.
        /// </summary>
        private void OnSummaryRowChanged(SummaryChangedArgs args)
        {
            HostEntry entry = args.A();
            SummaryChangeType changeType = args.a();
            GridRow row = entry.DB as GridRow;
            if (changeType == SummaryChangeType.TimeGraphChanged)
            {
                // Sets DA's time-graph flag from whether host settings has an axis for this host
                // and name, and passes DA.a() to that axis only when it is non-zero.
                if (row != null)
                {
                    AxisTickCalculator axis = base.GetHostSettings().A(entry.Da.HostID, entry.a());
                    entry.DA.b(axis != null);
                    if (axis != null && entry.DA.a() != 0)
                    {
                        axis.A(entry.DA.a());
                    }
                    row.RefreshCells(entry.DA);
                }
            }
            else if (changeType == SummaryChangeType.AddressChanged)
            {
                // The address is copied into DA and the button cell only when the row, the button
                // cell, DA.J() and the entry's IP address are all non-null.
                if (row?.ButtonCellAccessor() != null && entry.DA?.J() != null && entry.Da?.IPAddress != null)
                {
                    entry.DA.A(entry.Da.IPAddress);
                    row.ButtonCellAccessor().A(entry.DA);
                }
            }
            else if (changeType == SummaryChangeType.Removed)
            {
                // Removes the row by its item and clears the host-settings state for the entry's
                // Da. This branch has no check for a null row.
                base.GetTraceTable().RemoveRow(entry.DA);
                base.GetHostSettings().B(args.A().Da);
            }
            else if (changeType == SummaryChangeType.Added)
            {
                AxisTickCalculator axis = base.GetHostSettings().A(entry.Da.HostID, entry.a());
                entry.DA.b(axis != null);
                if (axis != null && entry.DA.a() != 0)
                {
                    axis.A(entry.DA.a());
                }
                // Builds the new row the same way LoadRows does and stores it in entry.DB for
                // later changes.
                GridRow newRow = base.GetTraceTable().AddRow(entry.DA, this.ViewModel.oR);
                entry.DB = newRow;
            }
            else if (changeType == SummaryChangeType.Updated)
            {
                // Updated and StatusChanged both re-read the time-graph flag and redraw the row's
                // cells, but only when the row exists.
                if (row != null)
                {
                    entry.DA.b(base.GetHostSettings().a(entry.Da.HostID, entry.a()));
                    row.RefreshCells(entry.DA);
                }
            }
            else if (changeType == SummaryChangeType.StatusChanged && row != null)
            {
                entry.DA.b(base.GetHostSettings().a(entry.Da.HostID, entry.a()));
                row.RefreshCells(entry.DA);
            }
        }

        /// <summary>
        /// Passes the view model's oR to the table, then calls the view model's m().
        /// </summary>
        private void UpdateMaxLatency()
        {
            base.GetTraceTable().UpdateMaxLatency(this.ViewModel.oR);
            this.ViewModel.m();
        }

        /// <summary>
        /// Optionally asks for confirmation, then persists the collector's data while showing a
        /// progress dialog. It returns -1 when confirm is false, and otherwise the chosen button, 1
        /// or 2. A choice of 0, or dismissing the progress dialog before the work ends, throws
        /// OperationCanceledException.
        /// </summary>
        public async Task<int> ConfirmAndPersistAsync(ICollector collector, bool confirm, int targetCount)
        {
            var cancelTokenSource = new CancellationTokenSource();
            int result = -1;
            if (confirm)
            {
                var buttons = new List<ActionButton<int>>
                {
                    ActionButton<int>.A(StringCache.GetString020(), 0),
                    ActionButton<int>.A(StringCache.CachedString999(), 1)
                };
                // The third choice is offered only when there is more than one target.
                if (targetCount > 1)
                {
                    buttons.Add(ActionButton<int>.A(StringCache.CachedString1000(), 2));
                }
                int choice = await AlertPresenter.A<int>(base.GetTraceTable().Window, cancelTokenSource, NSAlertStyle.Informational, StringCache.GetString733(), string.Format(StringCache.CachedString1001(), collector.E()), buttons.ToArray());
                if (choice == 0)
                {
                    throw new OperationCanceledException();
                }
                result = choice;
            }
            // The progress bar runs from 0 to 100 and is set directly from ProgressPercent.
            var view = new NSView(new CGRect(0f, 0f, 200f, 40f));
            var progressIndicator = new NSProgressIndicator(new CGRect(10f, 12f, 180f, 15f))
            {
                Indeterminate = false,
                MinValue = 0.0,
                MaxValue = 100.0
            };
            view.AddSubview(progressIndicator);
            var dialog = new ProgressDialog<bool>(base.GetTraceTable().Window, view, StringCache.GetString735());
            IProgressInfo progressInfo = await Task.Run(() => AppDelegate.PingServer.CreateProgressInfo());
            // Progress events can arrive on any thread, so updates to the message and the bar are
            // posted to the main thread.
            progressInfo.ProgressChanged += progress => this.BeginInvokeOnMainThread(() =>
            {
                if (!string.IsNullOrEmpty(progress.StatusMessage))
                {
                    dialog.A(progress.StatusMessage);
                }
                progressIndicator.DoubleValue = progress.ProgressPercent;
            });
            // The persist runs on the thread pool with the progress info's LoaderID, so its
            // progress reports reach the handler above.
            Task persistTask = Task.Run(() => collector.PersistEntitiesAsync(progressInfo.LoaderID));
            Task<bool> dialogTask = dialog.A(StringCache.GetString020(), true, Array.Empty<ActionButton<bool>>());
            dialog.A().Token.Register(() => progressInfo.Cancel());
            // Whichever finishes first decides the outcome. If the dialog finishes first, the
            // persist is told to cancel and the call throws.
            Task completed = await Task.WhenAny(new Task[] { persistTask, dialogTask });
            if (completed != persistTask)
            {
                progressInfo.Cancel();
                throw new OperationCanceledException();
            }
            dialog.A().Cancel();
            // The persist has already completed here; awaiting it rethrows any exception it ended
            // with.
            await persistTask;
            return result;
        }

        /// <summary>
        /// Builds a text export from the non-null rows' items, the view model's column set and the
        /// awaited max latency, and puts it on the general pasteboard.
        /// </summary>
        public override async void RefreshContent()
        {
            var rows = base.GetTraceTable().Rows
                .Where(t => t != null)
                .Select(t => t.RowItem());
            GraphViewModel viewModel = this.ViewModel;
            ColumnSet columns = ((GraphViewModel)this.ViewModel).b();
            float maxLatency = await this.ViewModel.N();
            string text = new GraphExportSettings(viewModel, columns, rows, maxLatency).A(this.ViewModel.n());
            PasteboardHelper.SetPasteboardString(NSPasteboard.GeneralPasteboard, text);
        }

        public override string GetTitle()
        {
            return this.ViewModel.G();
        }

        /// <summary>
        /// Polls until the table holds one row more than the view model has entries, or until the
        /// timeout runs out. With the defaults it checks every 10 ms for up to 3000 ms, about 300
        /// checks, and returns false when time runs out.
        /// </summary>
        public async Task<bool> WaitForRowsAsync(int pollInterval = 10, int timeout = 3000)
        {
            int waited = 0;
            while (this.ViewModel.C().Count + 1 != base.GetTraceTable().RowCount && waited < timeout)
            {
                await Task.Delay(pollInterval);
                waited += pollInterval;
            }
            return waited < timeout;
        }

        private Task LoadSummaryAsync()
        {
            return this.ViewModel.I();
        }

        /// <summary>
        /// Removes the entry for each selected row in turn; rows with no matching entry are
        /// skipped.
        /// </summary>
        private async Task RemoveSelectedRowsAsync()
        {
            foreach (var row in base.GetTraceTable().GetSelectedRows())
            {
                var entry = this.ViewModel.B(row.i().C(), row.A().HostID);
                if (entry != null)
                {
                    await this.ViewModel.A(entry);
                }
            }
        }

        /// <summary>
        /// Set in the constructor and subscribed to there; OnBeforeClose unsubscribes from the same
        /// instance.
        /// </summary>
        private ISummary summary;

        private RowContextMenu rowContextMenu;

        /// <summary>
        /// 0 when no reorder is queued, 1 from the moment OnReorderRequested queues one until
        /// ReorderRows finishes; only changed with Interlocked.
        /// </summary>
        private int pendingReorder;

        /// <summary>
        /// Holds the throttled delegate from InitializeViewModel so OnBeforeClose can unregister
        /// it; null after close.
        /// </summary>
        private Action<object> reorderThrottle;
    }
}
