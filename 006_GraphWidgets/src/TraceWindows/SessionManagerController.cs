using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Persistence;
using AppKit;
using Foundation;
using App.StringTables;
using AppShell;
using Callbacks;
using GraphWidgets;

namespace TraceWindows
{
    /// <summary>
    /// Session manager view controller.
    /// </summary>
    public partial class SessionManagerController : NSViewController
    {
        /// <summary>
        /// A menu object when user right clicks on the table.
        /// </summary>
        private NSMenu CreateContextMenu() {
            MenuItemGroup menu = new MenuItemGroup(null, null) {AutoEnablesItems = false};
            
            NSMenuItem refreshItem = new NSMenuItem(StringCache.DH(), (a, b) => RefreshSelectedSessions())
                {Enabled = true, State = NSCellStateValue.Off};
            menu.AddItem(refreshItem);
            
            NSMenuItem reloadItem = new NSMenuItem(StringCache.Dh(), (a, b) => ReloadSessions())
                {Enabled = true, State = NSCellStateValue.Off};
            menu.AddItem(reloadItem);
            
            NSMenuItem processItem = new NSMenuItem(StringCache.DI(), (a, b) => ApplyToAllSessions())
                {Enabled = true, State = NSCellStateValue.Off};
            menu.AddItem(processItem);

            menu.AddItem(NSMenuItem.SeparatorItem);
            
            NSMenuItem selectAllItem = new NSMenuItem(StringCache.Di(), (a, b) => SetClientState(true));
            menu.AddItem(selectAllItem);
            
            NSMenuItem deselectAllItem = new NSMenuItem(StringCache.DJ(), (a, b) => SetClientState(false));
            menu.AddItem(deselectAllItem);

            menu.A(() => {
                var selectedRows = this.GetSelectedRows();
                bool anySelected;
                
                refreshItem.Enabled = reloadItem.Enabled = processItem.Enabled = anySelected = selectedRows.Any();
                    
                selectAllItem.Enabled = selectedRows.Any(row => row.SupportsDynamicDns() && row.GetButton().State == NSCellStateValue.Off);
                deselectAllItem.Enabled = selectedRows.Any(row => row.SupportsDynamicDns() && row.GetButton().State == NSCellStateValue.On);
            });
            
            return menu;
        }
        
        /// <summary>
        /// View model to represent each table item.
        /// </summary>
        private class SessionRow
        {
            /// <summary>
            /// Generic persistence object.
            /// </summary>
            private ISessionSnapshot snapshot;
            
            /// <summary>
            /// Date formatter.
            /// </summary>
            private static readonly string dateFormat = string.Concat(
                CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, StringCache.aq(),
                CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);

            /// <summary>
            /// Collector label shown when the row has no dynamic DNS control.
            /// </summary>
            private string collectorLabel;
            
            /// <summary>
            /// Dictionary of column key -> control.
            /// </summary>
            private Dictionary<string, NSView> cells = new Dictionary<string, NSView>();
            
            /// <summary>
            /// Does this row have a dynamic DNS control?
            /// </summary>
            private bool supportsDynamicDns;

            /// <summary>
            /// Prefix for the sample count label.
            /// </summary>
            public string SamplePrefix = StringCache.CachedString776();
            
            /// <summary>
            /// Default constructor.
            /// </summary>
            public SessionRow(ISessionSnapshot k)
            {
                Snapshot(k);
                BuildCells();
            }

            /// <summary>
            /// Get persistence object.
            /// </summary>
            public ISessionSnapshot Snapshot() => snapshot;
            private void Snapshot(ISessionSnapshot k) => snapshot = k;

            /// <summary>
            /// Get collector label.
            /// </summary>
            public string CollectorLabel() => collectorLabel;
            private void CollectorLabel(string k) => collectorLabel = k;

            /// <summary>
            /// Does this row have the dynamic DNS control.
            /// </summary>
            public bool SupportsDynamicDns() => supportsDynamicDns;
            private void SupportsDynamicDns(bool k) => supportsDynamicDns = k;

            /// <summary>
            /// Update events collected for live session.
            /// </summary>
            public void UpdateSampleCount(long k)
            {
                Snapshot().B(k);
                
                // update label
                string label = SamplePrefix + ((int) (Math.Round(Snapshot().G() / 10d) * 10d)).ToString();
                if (k == -2) label = StringCache.CachedString777();
                else if (k == -1) label = StringCache.cY();
                
                ((cells[StringCache.CachedString773()] as NSTextField).StringValue) = label;
                ((cells[StringCache.CachedString773()] as NSTextField).Alignment) = NSTextAlignment.Right;
            }

            /// <summary>
            /// Get display name of the client sentinel.
            /// </summary>
            public string GetClientDisplay()
            {
                string display = StringCache.aX();
                if (!string.IsNullOrEmpty(Snapshot().D()))
                    display = AppDelegate.ClientSentinels.FirstOrDefault(IsMatchingSentinel)?.DisplayString ?? StringCache.CachedString778();
                return display;
            }

            public void BuildCells()
            {
                // create display fields
                string[][] array = {
                    new[] { StringCache.CachedString768(), Snapshot().h() },
                    new[] { StringCache.CachedString767(), Snapshot().b()?.ToString() ?? StringCache.CachedString779() },
                    new[] { StringCache.CachedString769(), Snapshot().a().ToLocalTime().ToString(dateFormat) },
                    new[] { StringCache.CachedString770(), Snapshot().B().ToLocalTime().ToString(dateFormat) },
                    new[] { StringCache.CachedString773(), StringCache.q() },
                    new[] { StringCache.CachedString771(), Snapshot().i().ToString() },
                    new[] { StringCache.CachedString774(), GetClientDisplay() }
                };
                
                // add labels
                foreach (string[] k in array)
                {
                    string text = k[0];
                    NSTextField val = CreateLabel(text);
                    val.StringValue = k[1];
                    cells[text] = val;
                }
                
                // update label
                UpdateSampleCount(Snapshot().G());
                
                // set last column
                bool supports;
                CollectorLabel(global::B.SessionDnsResolver.A(Snapshot(), out supports));
                SupportsDynamicDns(supports);

                NSView clientView;
                if (supports)
                {
                    NSButton button = new NSButton();
                    button.SetButtonType(NSButtonType.Switch);
                    button.State = Snapshot().c() == DynamicDnsMode.Auto ? NSCellStateValue.On : NSCellStateValue.Off;
                    button.Title = StringCache.CachedString780();
                    clientView = button;
                }
                else
                {
                    NSTextField label = CreateLabel(StringCache.CachedString772());
                    label.StringValue = CollectorLabel();
                    label.Enabled = false;
                    clientView = label;
                }
                cells[StringCache.CachedString772()] = clientView;
            }

            /// <summary>
            /// Get view for column identifier.
            /// </summary>
            public NSView GetCell(string k) => cells[k];

            /// <summary>
            /// Get client control.
            /// </summary>
            public NSButton GetButton() => GetCell(StringCache.CachedString772()) as NSButton;

            /// <summary>
            /// Search for client sentinel.
            /// </summary>
            private bool IsMatchingSentinel(IClientSentinelInfo clientSentinelInfo)
            {
                return clientSentinelInfo.UniqueID == Snapshot().D();
            }

            /// <summary>
            /// Create new label with given column identifier.
            /// </summary>
            private NSTextField CreateLabel(string k)
            {
                return new NSTextField
                {
                    Identifier = k, LineBreakMode = NSLineBreakMode.TruncatingTail, Bordered = false,
                    Selectable = false, Editable = false, BackgroundColor = NSColor.Clear
                };
            }
        }
        
        /// <summary>
        /// Table delegate.
        /// </summary>
        private class SessionTableDelegate : NSTableViewDelegate
        {
            /// <summary>
            /// Source of table items.
            /// </summary>
            private List<SessionRow> rows = new List<SessionRow>();

            /// <summary>
            /// Get data source.
            /// </summary>
            public List<SessionRow> Rows() => rows;
            
            /// <summary>
            /// Add given persistence object to view.
            /// </summary>
            public SessionRow AddRow(ISessionSnapshot k)
            {
                SessionRow data = new SessionRow(k);
                rows.Add(data);
                
                return data;
            }

            /// <summary>
            /// Get identifier of table view cell.
            /// </summary>
            private const string CellIdentifier = "sessionManagerTableCell";

            /// <summary>
            /// Request for data cell for given table column.
            /// </summary>
            public override NSView GetViewForItem(NSTableView k, NSTableColumn l, nint m)
            {
                if (rows.Count <= m)
                    return null;

                SessionRow row = this.rows[(int) m];
                NSView nsView = row.GetCell(l.Identifier);
                return nsView;
            }

            /// <summary>
            /// Get comparable data for given column from given persistence object.
            /// </summary>
            private IComparable GetSortKey(SessionRow k, string l)
            {
                ISessionSnapshot sessionSnapshot = k.Snapshot();
                if (l == StringCache.CachedString767())
                {
                    return (IComparable) global::A.TimeConverter.B(sessionSnapshot.b());
                }
                if (l == StringCache.CachedString768())
                {
                    return (IComparable) (object) sessionSnapshot.h();
                }
                if (l == StringCache.CachedString769())
                {
                    return (IComparable) (object) sessionSnapshot.a();
                }
                if (l == StringCache.CachedString770())
                {
                    return (IComparable) (object) sessionSnapshot.B();
                }
                if (l == StringCache.CachedString771())
                {
                    return (IComparable) (object) sessionSnapshot.i();
                }
                if (l == StringCache.CachedString772())
                {
                    if (!k.SupportsDynamicDns())
                        return k.CollectorLabel();

                    return k.GetButton().State.ToString();
                }
                if (l == StringCache.CachedString773())
                {
                    return (IComparable) (object) sessionSnapshot.G();
                }
                if (l == StringCache.CachedString774())
                    return k.GetClientDisplay();
                
                throw new Exception(StringCache.CachedString775());
            }

            /// <summary>
            /// Sort data set by view descriptors.
            /// </summary>
            public void SortBy(NSSortDescriptor k)
            {
                if (k.Ascending)
                    rows = Rows().OrderBy(row => GetSortKey(row, k.Key)).ToList();
                else rows = Rows().OrderByDescending(row => GetSortKey(row, k.Key)).ToList();
            }
        }

        /// <summary>
        /// Data source.
        /// </summary>
        private class SessionTableDataSource : NSTableViewDataSource
        {
            /// <summary>
            /// Provide number of rows in table view.
            /// </summary>
            public override nint GetRowCount(NSTableView k) => (((SessionTableDelegate) k.Delegate).Rows()).Count;

            /// <summary>
            /// Provide mechanism to sort data source.
            /// </summary>
            public override void SortDescriptorsChanged(NSTableView k, NSSortDescriptor[] l)
            {
                List<NSSortDescriptor> descriptors;
                if (l != null && l.Any() && l.Length != k.SortDescriptors.Length)
                {
                    var previous = k.SortDescriptors.Intersect(l);
                    descriptors = new List<NSSortDescriptor>();
                    foreach (NSSortDescriptor descriptor in k.SortDescriptors)
                        if (!previous.Contains(descriptor)) descriptors.Add(descriptor);
                } else descriptors = k.SortDescriptors.ToList();

                var first = descriptors.First();
                ((SessionTableDelegate) k.Delegate).SortBy(first);
                k.ReloadData();
            }
        }
        
        /// <summary>
        /// Column identifier data store.
        /// </summary>
        private class ColumnDefinition
        {
            /// <summary>
            /// Name of column for target's name.
            /// </summary>
            public const string TargetNameTitle = "Target Name";
            
            /// <summary>
            /// Name of column for target's first IP address.
            /// </summary>
            public const string TargetIpTitle = "Target IP";
            
            /// <summary>
            /// Name of column for session starting time.
            /// </summary>
            public const string SessionStartTitle = "Session Start";
            
            /// <summary>
            /// Name of column for session ending time.
            /// </summary>
            public const string SessionEndTitle = "Session End";
            
            /// <summary>
            /// Name of column for sample (events) count.
            /// </summary>
            public const string SamplesTitle = "Samples";
            
            /// <summary>
            /// Name of column for session state.
            /// </summary>
            public const string StateTitle = "State";
            
            /// <summary>
            /// Name of column for trace capability that follows IP address changes.
            /// </summary>
            public const string FollowIpChangesTitle = "Follow IP Changes";
            
            /// <summary>
            /// Name of column for client name.
            /// </summary>
            public const string ClientTitle = "Client";
            
            /// <summary>
            /// Get default column information.
            /// </summary>
            public static List<ColumnDefinition> CreateColumns() => new List<ColumnDefinition>
            {
                new ColumnDefinition(StringCache.CachedString768(), width: 130), new ColumnDefinition(StringCache.CachedString767(), width: 120),
                new ColumnDefinition(StringCache.CachedString772(), width: 110), new ColumnDefinition(StringCache.CachedString769(), width: 130),
                new ColumnDefinition(StringCache.CachedString770(), width: 130), new ColumnDefinition(StringCache.CachedString773(), width: 65),
                new ColumnDefinition(StringCache.CachedString771(), width: 70), new ColumnDefinition(StringCache.CachedString774(), width: 70)
            };
            
            /// <summary>
            /// Column identifier.
            /// </summary>
            private string title;
            public string Title() => title;
            private void Title(string k) => title = k;
            
            /// <summary>
            /// Column width.
            /// </summary>
            private float width;
            public float Width() => width;
            private void Width(float k) => width = k;

            /// <summary>
            /// Block access to ctor.
            /// </summary>
            private ColumnDefinition() { }

            /// <summary>
            /// Construct a new object with full information.
            /// </summary>
            public ColumnDefinition(string l, float width = 1)
            {
                this.Title(l);
                this.Width(width);
            }
        }

        /// <summary>
        /// Table view.
        /// </summary>
        private NSTableView sessionTable;
        public NSTableView SessionTable() => sessionTable;
        private void SessionTable(NSTableView k) => sessionTable = k;

        /// <summary>
        /// View model.
        /// </summary>
        private SessionListViewModel viewModel;
        public SessionListViewModel ViewModel() => viewModel;
        public void ViewModel(SessionListViewModel k) => viewModel = k;
        
        /// <summary>
        /// Cancellation source.
        /// </summary>
        private System.Threading.CancellationTokenSource loadingCancellation;
        
        /// <summary>
        /// Cancel loading of sample counts.
        /// </summary>
        public void CancelLoading() => loadingCancellation.Cancel();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SessionManagerController() => InitializeView();
        
        /// <summary>
        /// Create table view and its columns.
        /// </summary>
        private void InitializeView()
        {
            // add view
            SessionTable(new NSTableView());
            
            ColumnDefinition.CreateColumns().ForEach(AddColumn);

            // add delegate and data source
            SessionTable().Delegate = new SessionTableDelegate();
            SessionTable().DataSource = new SessionTableDataSource();

            // other properties
            SessionTable().UsesAlternatingRowBackgroundColors = true;
            SessionTable().AllowsMultipleSelection = true;

            // for click based retention tab control
            SessionTable().Menu = CreateContextMenu();
            SessionTable().DoubleClick += OnDoubleClick;
        }
        
        /// <summary>
        /// Double click handler to open the selected sessions.
        /// </summary>
        private void OnDoubleClick(object k, EventArgs l) => RefreshSelectedSessions();

        /// <summary>
        /// Get the rows selected in the table.
        /// </summary>
        private SessionRow[] GetSelectedRows()
        {
            var rows = ((SessionTableDelegate) SessionTable().Delegate).Rows();
            return SessionTable().SelectedRows.Select(index => rows[(int) index]).ToArray();
        }

        /// <summary>
        /// Run given operation for each selected row.
        /// </summary>
        private async Task ForEachSelectedRowAsync(Func<SessionRow, Task> callback)
        {
            foreach (SessionRow row in GetSelectedRows())
                await callback(row);
        }

        /// <summary>
        /// Show an informational alert.
        /// </summary>
        private void ShowAlert(string k)
        {
            NSAlert alert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Informational, MessageText = string.Format(StringCache.Dj(), k),
                InformativeText = StringCache.DK()
            };
            alert.RunModal();
        }

        /// <summary>
        /// Delete selected sessions.
        /// </summary>
        public async void ReloadSessions()
        {
            try
            {
                var sessions = ((SessionTableDelegate) SessionTable().Delegate).Rows();
                await ForEachSelectedRowAsync(async row =>
                {
                    await AppDelegate.B().DeleteSessionAsync(row.Snapshot().A());
                    sessions.Remove(row);
                });
                SessionTable().ReloadData();
            }
            catch (Exception exc) { ExceptionReporter.Instance.ShowErrorDialog(exc); }
        }

        /// <summary>
        /// Open each selected session in a trace window.
        /// </summary>
        public async void ApplyToAllSessions()
        {
            try
            {
                await ForEachSelectedRowAsync(async row =>
                {
                    await AppDelegate.OpenTraceWindowAsync(row.Snapshot().A(), null, true);
                    AppDelegate.FindTraceWindow(false)?.SetRefreshing(false);
                });
            }
            catch (Exception exc) { ExceptionReporter.Instance.ShowErrorDialog(exc); }
        }
        
        /// <summary>
        /// Open selected sessions in the summary or trace view.
        /// </summary>
        public async void RefreshSelectedSessions()
        {
            try
            {
                int count = GetSelectedRows().Count();
                if (count != 1 && AppDelegate.D().IsProMode())
                {
                    await AppDelegate.CreateSummaryWindowAsync();
                    ISummaryWindow summaryWindow = AppDelegate.G().FirstOrDefault(window => window.ViewModel.f());
                    if (summaryWindow == null)
                        return;

                    ButtonStyler.A(((TraceWindowController2) summaryWindow).GetTraceTable());
                    var sessionIds = new List<string>();
                    await ForEachSelectedRowAsync(async row =>
                    {
                        await AppDelegate.B().LoadSessionAsync(row.Snapshot().A());
                        sessionIds.Add(row.Snapshot().A());
                    });
                    await Task.Run(async () =>
                    {
                        await Task.Delay(1000);
                        BeginInvokeOnMainThread(() =>
                        {
                            var traceTable = ((TraceWindowController2) summaryWindow).GetTraceTable();
                            foreach (var gridRow in traceTable.Rows)
                            {
                                if (sessionIds.Any(id => id == gridRow.RowItem().i().SessionID))
                                {
                                    int index = traceTable.Rows.IndexOf(gridRow);
                                    traceTable.SelectRow(index, true);
                                }
                            }
                        });
                    });
                }
                else
                {
                    await ForEachSelectedRowAsync(async row =>
                    {
                        await AppDelegate.OpenTraceWindowAsync(row.Snapshot().A(), null, true);
                    });
                }

                if (count > 0)
                    ViewModel().d();
            }
            catch (Exception exc) { ExceptionReporter.Instance.ShowErrorDialog(exc); }
        }

        /// <summary>
        /// Refresh the view model.
        /// </summary>
        public void RefreshViewModel()
        {
            this.ViewModel().d();
        }

        /// <summary>
        /// Menu click handler to change client state.
        /// </summary>
        /// <param name="value">New state.</param>
        private void SetClientState(bool value)
        {
            var rows = GetSelectedRows().Where(row => row.SupportsDynamicDns())
                .Where(row => (long) row.GetButton().State == (value ? 0 : 1));
            foreach (var row in rows)
            {
                row.GetButton().State = value ? NSCellStateValue.On : NSCellStateValue.Off;
                UpdateDynamicDnsModeAsync(row);
            }
        }

        /// <summary>
        /// Attach the dynamic DNS toggle handler of the given row.
        /// </summary>
        private void AttachClientToggle(SessionRow k)
        {
            if(k.SupportsDynamicDns()) {
                var button = k.GetButton();
                button.Activated += (a, b) => UpdateDynamicDnsModeAsync(k);
            }
        }

        /// <summary>
        /// Apply the dynamic DNS state of the given row to its collector.
        /// </summary>
        private async Task UpdateDynamicDnsModeAsync(SessionRow k)
        {
            try
            {
                NSButton button = k.GetButton();
                string collectorId = await AppDelegate.B().GetCollectorIDBySessionIDAsync(k.Snapshot().A());
                ICollector collector = await AppDelegate.B().GetCollectorByIDAsync(collectorId);
                if (collector != null)
                    await collector.SetDynamicDnsModeAsync(button.State == NSCellStateValue.On ? DynamicDnsMode.Auto : DynamicDnsMode.Off);
            }
            catch (Exception exc) { ExceptionReporter.Instance.ShowErrorDialog(exc); }
        }
        
        /// <summary>
        /// Load stored sessions and their sample counts.
        /// </summary>
        public async Task LoadSessionsAsync()
        {
            var loadingSheet = IxdaRex.Mac.LoadingSheet.Show(true, StringCache.CachedString781(), ViewModel().B().Window);
            loadingCancellation = new System.Threading.CancellationTokenSource();

            var storedSessions = await AppDelegate.B().GetAllStoredSessionsAsync();
            var sessions = from session in storedSessions
                where session.F() != CollectorMode.Magneto
                orderby session.B() descending
                select session;
            
            var tableDelegate = (SessionTableDelegate) SessionTable().Delegate;
            
            var list = (from session in sessions select tableDelegate.AddRow(session)).ToList();
            list.ForEach(AttachClientToggle);
            
            SessionTable().ReloadData();
            SessionTable().SortDescriptors = new[] {
                new NSSortDescriptor(StringCache.CachedString770(), false)
            };

            foreach (SessionRow item in list)
            {
                long sampleCount = -1L;
                if (loadingCancellation.IsCancellationRequested)
                {
                    loadingSheet?.CancelToken.Cancel();
                    return;
                }
                try
                {
                    sampleCount = await AppDelegate.B().GetSampleCountForSessionAsync(item.Snapshot().A(), loadingCancellation.Token);
                }
                catch (OperationCanceledException) { return; }
                catch
                {
                    sampleCount = -2L;
                }

                base.InvokeOnMainThread(delegate
                {
                    item.UpdateSampleCount(sampleCount);
                });
            }

            loadingSheet?.CancelToken.Cancel();
        }
        
        /// <summary>
        /// Add a sortable column to the table.
        /// </summary>
        /// <param name="k">Column description.</param>
        private void AddColumn(ColumnDefinition k) {
            NSSortDescriptor descriptor = new NSSortDescriptor(k.Title(), true);
            NSTableColumn column = new NSTableColumn(k.Title());
			column.HeaderCell.StringValue = k.Title();
            column.Width = (nfloat) k.Width();
            column.SortDescriptorPrototype = descriptor;

            SessionTable().AddColumn(column);
        }
    }
}
