/*
 * Shows a macOS panel where the user picks network discovery methods, starts or stops a scan
 * through a DiscoveryViewModel, and browses the devices found in a sortable, multi-select table.
 * The view model reports each device through CollectionChangedEvent. Each one becomes a
 * DeviceDiscoveryRowViewHolder appended to _rowViewHolders, and the table reads cell views back
 * through DeviceTableSource callbacks. Sorting never reorders that list: _rowSortMap translates
 * table rows to list positions, and each lookup goes through GetRowFromTableIndex. Selected or all
 * devices can be opened in trace windows, added to one shared summary window, or exported to a CSV
 * file. Handlers of view-model events re-dispatch to the main thread before touching AppKit.
 */
using System;
using Seldevel.NetworkDiscovery;
using Seldevel.NetworkDiscovery.Model;
using AppKit;
using CoreGraphics;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using NLog;
using System.Net;
using System.Threading.Tasks;
using Foundation;
using System.IO;
using System.Text;
using System.Reflection;
using AppShell;
using TraceWindows;
using GraphWidgets;
using HubServer;
using App.StringTables;
using D;

namespace IxdaRex.Mac
{
    [Obfuscation(ApplyToMembers = true)]
    public class DeviceDiscoveryView : NSView
    {
        /// <summary>
        /// Spacing used between controls and the view edges in ResizeSubviewsWithOldSize, and for
        /// the divider position in DrawRect.
        /// </summary>
        private const float PADDING = 11f;
        private const float TOP_CONTROLS_HEIGHT = 135f;
        /// <summary>
        /// Height passed to SizeToFit for every button, and used for the fixed frame of the run
        /// button.
        /// </summary>
        private const float BUTTON_HEIGHT = 28f;

        private NSTextField _selectMethodsLabel;
        /// <summary>
        /// The four method checkboxes, grouped so ViewModel_RunningToggled can enable or disable
        /// them together.
        /// </summary>
        private NSButton[] _methodBtns;
        private NSButton _methodBtnSubnetPing;
        private NSButton _methodBtnZeroconf;
        private NSButton _methodBtnSsdp;
        private NSButton _methodBtnArp;
        private AgentComboBox _agentComboBox;
        private NSButton _toggleRunBtn;
        private NSButton _addSelectedToSummaryBtn;
        private NSButton _addAllToSummaryBtn;
        private NSButton _openTargetBtn;
        private NSButton _exportToCSVBtn;
        private NSTableView _tableView;
        private NSScrollView _scrollView;
        private DeviceTableSource _deviceTableSource;
        private DiscoveryViewModel _viewModel;

        /// <summary>
        /// Holders in arrival order. A holder's index here is the view-model index that Update
        /// events refer to, which is why sorting uses _rowSortMap instead of reordering this list.
        /// </summary>
        private List<DeviceDiscoveryRowViewHolder> _rowViewHolders;

        /// <summary>
        /// Null means unsorted. Otherwise the key is a table row index and the value is an index
        /// into _rowViewHolders.
        /// </summary>
        private Dictionary<int, int> _rowSortMap;
        /// <summary>
        /// Column lookup by column object. GetRowView uses it to pick a cell, and _enumColEDict
        /// gives the reverse lookup for widths and hiding.
        /// </summary>
        private Dictionary<NSTableColumn, DeviceInfoColumnType> _colEnumDict;
        private Dictionary<DeviceInfoColumnType, NSTableColumn> _enumColEDict;
        /// <summary>
        /// Summary window reused by every add-to-summary request. It is reset to null when that
        /// window closes.
        /// </summary>
        private ISummaryWindow _summary;

        /// <summary>
        /// A flipped coordinate system puts the origin at the top-left, so the layout's Y values
        /// grow downward and the label at y 5.5 sits at the top.
        /// </summary>
        public override bool IsFlipped => true;
        public DiscoveryViewModel ViewModel
        {
            get => _viewModel;
            private set => _viewModel = value;
        }

        public DeviceDiscoveryView()
        {
            _rowViewHolders = new List<DeviceDiscoveryRowViewHolder>();
            _colEnumDict = new Dictionary<NSTableColumn, DeviceInfoColumnType>();
            _enumColEDict = new Dictionary<DeviceInfoColumnType, NSTableColumn>();

            ViewModel = DiscoveryViewModel.Create<DiscoveryTargetType, DiscoveryResultType, DiscoveryServices>();
            // Discovery exceptions may be raised on any thread, but the exception dialog needs the
            // main thread. It runs inline when already there and is queued otherwise.
            ViewModel.RunDiscoveryExceptionEvent += ex =>
            {
                void Callback() => ExceptionReporter.Instance.ShowException(ex, false, Window, null, null);
                if (NSThread.IsMain)
                    Callback();
                else
                    BeginInvokeOnMainThread(Callback);
            };
            ViewModel.ProtocolEnabledToggledEvent += ViewModel_ProtocolEnabledToggled;
            // Not awaited, so the constructor goes on building the UI while agent devices load.
            ViewModel.AddOrRefreshAgentDevicesAsync();

            _tableView = new NSTableView();
            _tableView.AllowsEmptySelection = true;
            _tableView.GridStyleMask = NSTableViewGridStyle.SolidVerticalLine;
            _tableView.UsesAlternatingRowBackgroundColors = true;
            _tableView.AllowsMultipleSelection = true;
            _tableView.DoubleClick += TableView_DoubleClickAsyncVoid;
            // One column per DeviceInfoColumnType member. Each member must carry a Display
            // attribute, because its Name is read through a direct cast with no null check.
            foreach (DeviceInfoColumnType e in Enum.GetValues(typeof(DeviceInfoColumnType)))
            {
                var col = new NSTableColumn(e.ToString());
                string Name = ((DisplayAttribute)e.GetType()
                                  .GetField(e.ToString())
                                  .GetCustomAttribute<DisplayAttribute>()).Name;
                // The sort key is the member's integer value as an invariant-culture string, for
                // example "3". UpdateRowSortMap parses it back with the same culture to recover
                // the column.
                col.SortDescriptorPrototype = new NSSortDescriptor(((int)e).ToString(System.Globalization.CultureInfo.InvariantCulture), true);
                col.Title = Name;
                _colEnumDict[col] = e;
                _enumColEDict[e] = col;
                _tableView.AddColumn(col);
            }

            // Only these five columns get explicit widths; the rest keep the default.
            _enumColEDict[DeviceInfoColumnType.Hostname].Width = 115;
            _enumColEDict[DeviceInfoColumnType.IP].Width = 135;
            _enumColEDict[DeviceInfoColumnType.MacAddr].Width = 135;
            _enumColEDict[DeviceInfoColumnType.MacVender].Width = 135;
            _enumColEDict[DeviceInfoColumnType.PingLatency].Width = 50;

            // The source keeps no data of its own and asks this view for the row count and cell
            // views on demand.
            _tableView.Source = _deviceTableSource = new DeviceTableSource(GetRowView, GetRowCount);
            _deviceTableSource.SortDescriptorsChangedEvent += DeviceTableSource_SortDescriptorsChangedEvent;

            _scrollView = new NSScrollView();
            _scrollView.DocumentView = _tableView;
            _scrollView.HasVerticalScroller = true;

            AddSubview(_scrollView);

            _selectMethodsLabel = new NSTextField()
            {
                StringValue = StringConstants.LABEL_DISCOVERY_METHODS,
                Selectable = false,
                Editable = false,
                DrawsBackground = false,
                Bordered = false,
            };

            _selectMethodsLabel.TextColor = NSColor.Text;
            // Enlarges the label font by 10%, then sizes the label to fit so its Bounds are ready
            // for layout.
            _selectMethodsLabel.Font = NSFont.FromFontName(_selectMethodsLabel.Font.FontName, _selectMethodsLabel.Font.PointSize * 1.1f);
            _selectMethodsLabel.SizeToFit();
            AddSubview(_selectMethodsLabel);

            // Each method checkbox starts from its method's Enabled flag and writes the new state
            // back on every click.
            _methodBtnSubnetPing = new NSButton();
            _methodBtnSubnetPing.Title = _viewModel.SubnetPingMethod.Name;
            _methodBtnSubnetPing.SetButtonType(NSButtonType.Switch);
            _methodBtnSubnetPing.State = _viewModel.SubnetPingMethod.Enabled ? NSCellStateValue.On : NSCellStateValue.Off;
            _methodBtnSubnetPing.SizeToFit(BUTTON_HEIGHT);
            _methodBtnSubnetPing.Activated += (s, e) =>
            {
                _viewModel.SubnetPingMethod.Enabled = _methodBtnSubnetPing.State == NSCellStateValue.On;
            };
            AddSubview(_methodBtnSubnetPing);

            _methodBtnZeroconf = new NSButton();
            _methodBtnZeroconf.Title = _viewModel.ZeroconfMethod.Name;
            _methodBtnZeroconf.SetButtonType(NSButtonType.Switch);
            _methodBtnZeroconf.State = _viewModel.ZeroconfMethod.Enabled ? NSCellStateValue.On : NSCellStateValue.Off;
            _methodBtnZeroconf.SizeToFit(BUTTON_HEIGHT);
            _methodBtnZeroconf.Activated += (s, e) =>
            {
                _viewModel.ZeroconfMethod.Enabled = _methodBtnZeroconf.State == NSCellStateValue.On;
            };
            AddSubview(_methodBtnZeroconf);

            _methodBtnSsdp = new NSButton();
            _methodBtnSsdp.Title = _viewModel.SsdpMethod.Name;
            _methodBtnSsdp.SetButtonType(NSButtonType.Switch);
            _methodBtnSsdp.State = _viewModel.SsdpMethod.Enabled ? NSCellStateValue.On : NSCellStateValue.Off;
            _methodBtnSsdp.SizeToFit(BUTTON_HEIGHT);
            _methodBtnSsdp.Activated += (s, e) =>
            {
                _viewModel.SsdpMethod.Enabled = _methodBtnSsdp.State == NSCellStateValue.On;
            };
            AddSubview(_methodBtnSsdp);

            _methodBtnArp = new NSButton();
            _methodBtnArp.Title = _viewModel.ArpMethod.Name;
            _methodBtnArp.SetButtonType(NSButtonType.Switch);
            _methodBtnArp.State = _viewModel.ArpMethod.Enabled ? NSCellStateValue.On : NSCellStateValue.Off;
            _methodBtnArp.SizeToFit(BUTTON_HEIGHT);
            _methodBtnArp.Activated += (s, e) =>
            {
                _viewModel.ArpMethod.Enabled = _methodBtnArp.State == NSCellStateValue.On;
            };
            AddSubview(_methodBtnArp);

            _methodBtns = new[] { _methodBtnSubnetPing, _methodBtnZeroconf, _methodBtnSsdp, _methodBtnArp };

            _toggleRunBtn = new NSButton
            {
                BezelStyle = NSBezelStyle.TexturedSquare,
                Title = StringConstants.BTN_START_SCAN
            };
            // Fixed width instead of SizeToFit. The layout reads this width to decide whether the
            // button fits on the checkbox row.
            _toggleRunBtn.SetFrameSize(new CGSize(150, BUTTON_HEIGHT));
            _toggleRunBtn.Activated += ToggleRunBtn_Activated;
            AddSubview(_toggleRunBtn);

            _exportToCSVBtn = new NSButton()
            {
                BezelStyle = NSBezelStyle.TexturedSquare,
                Title = StringConstants.BTN_EXPORT_CSV
            };
            _exportToCSVBtn.SizeToFit(BUTTON_HEIGHT);
            _exportToCSVBtn.Activated += ExportToCSVBtn_Activated;
            AddSubview(_exportToCSVBtn);

            _addSelectedToSummaryBtn = new NSButton()
            {
                BezelStyle = NSBezelStyle.TexturedSquare,
                Title = StringConstants.BTN_ADD_SELECTED_SUMMARY
            };
            _addSelectedToSummaryBtn.SizeToFit(BUTTON_HEIGHT);
            _addSelectedToSummaryBtn.Activated += AddSelectedToSummaryBtn_Activated;
            
            _addAllToSummaryBtn = new NSButton()
            {
                BezelStyle = NSBezelStyle.TexturedSquare,
                Title = StringConstants.BTN_ADD_ALL_SUMMARY
            };
            _addAllToSummaryBtn.SizeToFit(BUTTON_HEIGHT);
            _addAllToSummaryBtn.Activated += AddAllToSummaryBtn_Activated;
            // Both summary buttons are always created and laid out, but they are added to the view
            // only in pro mode. GetExportToCSVBtnLeft picks its anchor to match.
            if (AppDelegate.Context().IsProMode())
            {
                AddSubview(_addSelectedToSummaryBtn);
                AddSubview(_addAllToSummaryBtn);
            }
            

            _openTargetBtn = new NSButton()
            {
                BezelStyle = NSBezelStyle.TexturedSquare,
                Title = StringConstants.BTN_OPEN_TARGET,
            };
            _openTargetBtn.SizeToFit(BUTTON_HEIGHT);
            _openTargetBtn.Activated += OpenTargetBtn_ActivatedAsyncVoid;
            AddSubview(_openTargetBtn);

            // Subscribed once every control exists, since these handlers touch _toggleRunBtn and
            // _tableView.
            ViewModel.RunningToggledEvent += ViewModel_RunningToggled;
            ViewModel.CollectionChangedEvent += ViewModel_CollectionChanged;

            // Starts a scan as soon as the view is built, using whichever methods are enabled.
            ViewModel.ToggleRunDiscoveryAsync();
        }

        /// <summary>
        /// The selection is captured before the map changes, because GetSelectedRows reads table
        /// indexes through the current map.
        /// </summary>
        private void DeviceTableSource_SortDescriptorsChangedEvent()
        {
            var selectedRows = GetSelectedRows();
            UpdateRowSortMap();
            ReloadTableDataPreservingSelection(selectedRows);
        }

        /// <summary>
        /// Rebuilds the map from the table's sort descriptors. The first descriptor is the primary
        /// key and later ones break ties through ThenBy. No descriptors clears the map to null.
        /// </summary>
        private void UpdateRowSortMap()
        {
            var tableSortDescriptors = _tableView.SortDescriptors;
            if (tableSortDescriptors.Length == 0)
            {
                _rowSortMap = null;
                return;
            }

            var sortDescriptors = tableSortDescriptors.Select(s =>
                new SortCriterion<DeviceInfoColumnType, bool>((DeviceInfoColumnType)Convert.ToInt32(s.Key, System.Globalization.CultureInfo.InvariantCulture), s.Ascending));

            IOrderedEnumerable<DeviceDiscoveryRowViewHolder> orderedRows = null;

            foreach (var sortDesc in sortDescriptors)
            {
                if (orderedRows == null)
                {
                    if (sortDesc.Ascending)
                        orderedRows = _rowViewHolders.OrderBy(r => r.Device.GetValue(sortDesc.Field));
                    else
                        orderedRows = _rowViewHolders.OrderByDescending(r => r.Device.GetValue(sortDesc.Field));
                }
                else
                {
                    if (sortDesc.Ascending)
                        orderedRows = orderedRows.ThenBy(r => r.Device.GetValue(sortDesc.Field));
                    else
                        orderedRows = orderedRows.ThenByDescending(r => r.Device.GetValue(sortDesc.Field));
                }
            }

            // Holders in display order: position x here is table row x.
            var sortedIndexes = orderedRows.ToArray();

            _rowSortMap = new Dictionary<int, int>();
            for (var x = 0; x < sortedIndexes.Length; x++)
            {
                // IndexOf searches linearly, so a rebuild costs time quadratic in the row count.
                // Example: holders [A,B,C] sorted to [C,A,B] give the map {0→2, 1→0, 2→1}.
                var unsortedIndex = _rowViewHolders.IndexOf(sortedIndexes[x]);
                _rowSortMap[x] = unsortedIndex;
            }
        }
        /// <summary>
        /// Turns a table row into a holder, using the identity when unsorted. Cell views,
        /// selection, the context menu and double-click all depend on it.
        /// </summary>
        private DeviceDiscoveryRowViewHolder GetRowFromTableIndex(int tableIndex)
        {
            int rowViewIndex;
            if (_rowSortMap == null)
            {
                rowViewIndex = tableIndex;
            }
            else
            {
                rowViewIndex = _rowSortMap[tableIndex];
            }

            return _rowViewHolders[rowViewIndex];
        }

        private void ViewModel_ProtocolEnabledToggled(DiscoveryMethod protoocol)
        {
            UpdateColumnDisplays();
        }

        /// <summary>
        /// Hides the columns whose data only a disabled method supplies. Latency needs subnet ping,
        /// and MAC and vendor need ARP. Descriptions are hidden only when both SSDP and Zeroconf
        /// are off.
        /// </summary>
        private void UpdateColumnDisplays()
        {
            _enumColEDict[DeviceInfoColumnType.PingLatency].Hidden = !_viewModel.SubnetPingMethod.Enabled;

            _enumColEDict[DeviceInfoColumnType.MacAddr].Hidden = !_viewModel.ArpMethod.Enabled;
            _enumColEDict[DeviceInfoColumnType.MacVender].Hidden = !_viewModel.ArpMethod.Enabled;

            _enumColEDict[DeviceInfoColumnType.Descriptions].Hidden = !_viewModel.SsdpMethod.Enabled && !_viewModel.ZeroconfMethod.Enabled;
        }

        private async void TableView_DoubleClickAsyncVoid(object sender, EventArgs e)
        {
            // ClickedRow is negative for a double-click outside any row, such as on empty space,
            // so those clicks are ignored.
            var row = _tableView.ClickedRow;
            if (row >= 0)
            {
                await OpenTargetsForRowsAsync(GetRowFromTableIndex((int)row));
            }
        }

        /// <summary>
        /// Adds devices to the summary window on a background task. The rows are copied into a list
        /// inside the task, so a lazy query, like the one from AddAllToSummaryBtn_Activated, is
        /// enumerated once, on that thread.
        /// </summary>
        private async void AddToSummary(IEnumerable<DeviceDiscoveryRowViewHolder> rows)
        {
            try
            {
                var summary = await GetSummary();
                await Task.Run(async () =>
                {
                    foreach (var row in new List<DeviceDiscoveryRowViewHolder>(rows))
                    {
                        // Skips devices whose IP is already a summary target, so repeated clicks
                        // add no duplicates. A ScanException for one device is ignored so the rest
                        // are still added.
                        if (!summary.ViewModel.Targets.Any(s => s.Target.IPAddress.Equals(row.Device.IPAddress)))
                        {
                            try
                            {
                                await summary.AddOrRefreshDeviceAndScheduleAsync(row.Device.IPAddress);
                            }
                            catch (ScanException) { }
                        }
                    }
                });

                // Brings the summary forward only after every add has finished. Any other failure
                // ends in an error dialog.
                summary.Window.MakeKeyAndOrderFront(AppDelegate.Instance);
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Lets callers pass single holders or arrays; it forwards to the enumerable overload.
        /// </summary>
        private void AddToSummary(params DeviceDiscoveryRowViewHolder[] rows) => AddToSummary((IEnumerable<DeviceDiscoveryRowViewHolder>)rows);

        /// <summary>
        /// Opens a new summary window on first use and caches it. The close callback clears the
        /// cache only if the closed window is still the cached one, so a newer window is never
        /// dropped. The cast requires the window to be a TraceWindowController2.
        /// </summary>
        private async Task<ISummaryWindow> GetSummary()
        {
            if (_summary == null)
            {
                _summary = await AppDelegate.ShowSummaryAsync(null, StringConstants.NEW_SUMMARY_NAME);
                ((TraceWindowController2)_summary).AddClosed(sum =>
                {
                    if (_summary == sum)
                        _summary = null;
                });
            }

            return _summary;
        }
        /// <summary>
        /// The context menu selects the row under the pointer, replacing the selection, and offers
        /// copying its IP, MAC or hostname. It returns null, meaning no menu, when the pointer is
        /// off every row.
        /// </summary>
        public override NSMenu MenuForEvent(NSEvent theEvent)
        {
            // Converts the event's window coordinates (a null view means the window) into table
            // coordinates.
            var row = _tableView.GetRow(_tableView.ConvertPointFromView(theEvent.LocationInWindow, null));
            if (row >= 0)
            {
                _tableView.SelectRow(row, false);
                var menu = new NSMenu();

                var device = GetRowFromTableIndex((int)row);

                menu.AddItem(new NSMenuItem(StringConstants.MENU_ITEM_COPY_IP, (s, e) => PasteboardHelper.CopyToPasteboard(device.Device.IPAddressString)));
                menu.AddItem(new NSMenuItem(StringConstants.MENU_ITEM_COPY_MAC, (s, e) => PasteboardHelper.CopyToPasteboard(device.Device.MACAddress)));
                menu.AddItem(new NSMenuItem(StringConstants.MENU_ITEM_COPY_HOSTNAME, (s, e) => PasteboardHelper.CopyToPasteboard(device.Device.Hostname)));
                return menu;
            }

            return null;
        }
        /// <summary>
        /// Reloads the table and then reselects by holder identity, not by index, so the selection
        /// follows the same devices after rows are added or re-sorted. Called off the main thread,
        /// it requeues itself with the same argument.
        /// </summary>
        private void ReloadTableDataPreservingSelection(DeviceDiscoveryRowViewHolder[] selectedRows = null)
        {
            void Callback() => ReloadTableDataPreservingSelection(selectedRows);
            if (!NSThread.IsMain)
                BeginInvokeOnMainThread(Callback);
            else
            {
                if (selectedRows == null)
                    selectedRows = GetSelectedRows();

                _tableView.ReloadData();
                _tableView.RefreshSortIndicators();
                foreach (var selectedRow in selectedRows)
                {
                    // The holder's position in the unsorted list. -1 means the holder is no longer
                    // in the list, and it is skipped.
                    var rowIndex = _rowViewHolders.IndexOf(selectedRow);

                    if (rowIndex > -1)
                    {
                        if (_rowSortMap != null)
                            rowIndex = _rowSortMap.FirstOrDefault(r => r.Value == rowIndex).Key;

                        // Passing true extends the selection, so every previously selected device
                        // is restored.
                        _tableView.SelectRow(rowIndex, true);
                    }
                }
            }
        }

        /// <summary>
        /// An Update replaces the device in the existing holder at the view-model index and does
        /// not reload the table. Any other change appends a new holder and reloads.
        /// </summary>
        private void ViewModel_CollectionChanged(CollectionChangedArgs args)
        {
            void Callback() => ViewModel_CollectionChanged(args);
            if (!NSThread.IsMain)
                BeginInvokeOnMainThread(Callback);
            else
            {
                if (args.ChangedAction == CollectionChangeKind.Update)
                {
                    var row = _rowViewHolders[args.ViewModelIndex];
                    if (row != null)
                        (_rowViewHolders[args.ViewModelIndex]).UpdateDevice(args.Device);
                }
                else
                {
                    var row = new DeviceDiscoveryRowViewHolder();
                    row.UpdateDevice(args.Device);
                    _rowViewHolders.Add(row);
                    // While sorted, the new device gets an identity entry. Example: with 3 rows
                    // sorted, a device at index 3 gets map[3]=3 and shows last until the next
                    // re-sort.
                    if (_rowSortMap != null)
                        _rowSortMap[args.ViewModelIndex] = args.ViewModelIndex;

                    ReloadTableDataPreservingSelection();
                }
            }
        }

        /// <summary>
        /// The count always covers the whole list; no rows are filtered out.
        /// </summary>
        private int GetRowCount()
        {
            return _rowViewHolders.Count;
        }

        /// <summary>
        /// Cells are indexed by the column's enum integer, so each holder's Cells must follow the
        /// DeviceInfoColumnType order.
        /// </summary>
        private NSView GetRowView(NSTableColumn col, int row)
        {
            var columnId = (int)_colEnumDict[col];
            return GetRowFromTableIndex(row).Cells[columnId];
        }

        /// <summary>
        /// Updates the run button title. The method checkboxes are locked while a scan runs so the
        /// method set cannot change mid-scan. The run button is re-enabled because
        /// ToggleRunBtn_Activated disables it until this event arrives.
        /// </summary>
        private void ViewModel_RunningToggled()
        {
            if (ViewModel.Running)
            {
                _toggleRunBtn.Title = StringConstants.BTN_STOP_SCAN;
            }
            else
            {
                _toggleRunBtn.Title = StringConstants.BTN_RESTART_SCAN;
            }

            foreach (var btn in _methodBtns)
            {
                btn.Enabled = !ViewModel.Running;
            }

            _toggleRunBtn.Enabled = true;
        }

        /// <summary>
        /// Translates the table's selected indexes through the sort map into holders.
        /// </summary>
        private DeviceDiscoveryRowViewHolder[] GetSelectedRows()
        {
            return _tableView.SelectedRows.ToArray().Select(r => GetRowFromTableIndex((int)r)).ToArray();
        }

        /// <summary>
        /// The button stays disabled while targets open, which blocks repeat clicks. The finally
        /// block re-enables it even after the empty-selection return or an exception.
        /// </summary>
        private async void OpenTargetBtn_ActivatedAsyncVoid(object sender, EventArgs e)
        {
            _openTargetBtn.Enabled = false;
            try
            {
                var rows = GetSelectedRows();
                if (!rows.Any())
                {
                    AlertPresenter.A(StringConstants.ALERT_SELECT_ITEM_TO_TRACE);
                    return;
                }

                await OpenTargetsForRowsAsync(rows);
            }
            finally
            {
                _openTargetBtn.Enabled = true;
            }
        }

        /// <summary>
        /// Handles rows one after another. A trace window already targeting the same IP is brought
        /// to front; otherwise a trace window is fetched or created and starts tracing that
        /// address. The null-conditional access skips windows with no view model or target.
        /// </summary>
        private async Task OpenTargetsForRowsAsync(params DeviceDiscoveryRowViewHolder[] rows)
        {
            foreach (var row in rows)
            {
                var existingDel = AppDelegate.GetTraceWindows().FirstOrDefault(s => row.Device.IPAddress.Equals(s.ViewModel?.Target?.IPAddress));
                if (existingDel != null)
                    existingDel.Window.MakeKeyAndOrderFront(AppDelegate.Instance);
                else
                {
                    var del = await AppDelegate.GetOrCreateTraceWindowAsync();
                    if (del != null)
                        await del.StartTraceForAddressAsync(row.Device.IPAddress, null);
                }
            }

        }

        private void AddSelectedToSummaryBtn_Activated(object sender, EventArgs e)
        {
            AddToSummary(GetSelectedRows());
        }

        private void AddAllToSummaryBtn_Activated(object sender, EventArgs e)
        {
            AddToSummary(_rowViewHolders.Where(row =>
            {
                var addy = row.Device.IPAddress;
                if (addy.Equals(IPAddress.Any) ||
                    addy.Equals(IPAddress.None) ||
                    addy.Equals(IPAddress.IPv6Any) ||
                    addy.Equals(IPAddress.IPv6None))
                {
                    return false;
                }

                return true;
            }));
        }

        /// <summary>
        /// Builds the export lines, asks for a file path, and writes a header line followed by one
        /// line per row. It then confirms with an alert. An OperationCanceledException returns
        /// silently, and any other exception shows an error dialog.
        /// </summary>
        private async void ExportToCSVBtn_Activated(object sender, EventArgs e)
        {
            try
            {
                var rows = ViewModel.Devices ?? _rowViewHolders.Select(row => string.Join(IdentityCsv.Instance().A, row.Device.ToDelimitedStringArray())).ToList();
                if (rows == null)
                {
                    throw new Exception(StringConstants.ALERT_NO_DATA_AVAILABLE_TO_EXPORT);
                }

                var fsDlg = new AlertRequest(
                    StringCache.CachedString896(),
                    StringConstants.DEFAULT_EXPORT_FILE_NAME,
                    new[] { StringConstants.DEFAULT_EXPORT_FILE_EXT });

                var filePath = await fsDlg.RunModalAsync();

                var sb = new StringBuilder();

                // The header is written before any data row.
                sb.AppendLine(IdentityCsv.Instance().B);
                foreach (var r in rows)
                {
                    sb.AppendLine(r);
                }

                await File.WriteAllTextAsync(filePath, sb.ToString());

                var alert = new NSAlert()
                {
                    MessageText = StringConstants.LABEL_EXPORT_SUCCESS,
                    InformativeText = StringConstants.MESSAGE_EXPORT_SUCCESS
                };

                alert.RunModal();
                
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                    return;
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// While running, it disables the button and cancels. Otherwise it needs at least one
        /// enabled method and then clears the old results before restarting. A click with no method
        /// enabled only shows an alert.
        /// </summary>
        private void ToggleRunBtn_Activated(object sender, EventArgs e)
        {
            if (ViewModel.Running)
            {
                _toggleRunBtn.Enabled = false;
                ViewModel.CancelRunDiscoveryAsync();
            }
            else
            {
                if (_viewModel.DiscoveryMethods.Any(p => p.Enabled))
                {
                    _rowSortMap = null;
                    _rowViewHolders.Clear();
                    _tableView.RefreshSortIndicators();
                    // Runs over the now-empty list. With sort descriptors present, the map becomes
                    // an empty dictionary that new rows fill with identity entries; with none, it
                    // stays null.
                    UpdateRowSortMap();
                    _tableView.ReloadData();

                    // Kept disabled until ViewModel_RunningToggled reports the new state.
                    _toggleRunBtn.Enabled = false;
                    ViewModel.ToggleRunDiscoveryAsync();
                }
                else
                {
                    AlertPresenter.A(StringConstants.ALERT_ENABLE_METHOD_TO_START);
                }
            }
        }

        /// <summary>
        /// Paints the window background beneath the control area and draws a 1-point divider along
        /// its top edge.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);

            var gc = NSGraphicsContext.CurrentContext.GraphicsPort;
            // Truncating to an integer and adding .5 centers the 1-point line on a pixel row, so
            // it renders sharp instead of blurred across two rows.
            var controlsAreaBorderY = (int)(_toggleRunBtn.Frame.Bottom + PADDING) + .5f;

            gc.SetFillColor(NSColor.WindowBackground.CGColor);
            gc.FillRect(new CGRect(0, controlsAreaBorderY, Bounds.Width, Bounds.Height - controlsAreaBorderY));

            // Toolbar horizontal divider
            gc.MoveTo(0, controlsAreaBorderY);
            gc.AddLineToPoint(Bounds.Width, controlsAreaBorderY);
            gc.SetStrokeColor(NSColor.LightGray.CGColor);
            gc.SetLineWidth(1);
            gc.StrokePath();
        }

        /// <summary>
        /// Lays out top to bottom: the label, then two columns of two checkboxes, the run button at
        /// the right, the table in the middle, and the action buttons along the bottom, placed
        /// right to left.
        /// </summary>
        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            _selectMethodsLabel.Frame = new CGRect(
                PADDING,
                5.5f,
                _selectMethodsLabel.Bounds.Width,
                _selectMethodsLabel.Bounds.Height);

            var btnY = _selectMethodsLabel.Frame.Bottom + 5.5f;

            _methodBtnSubnetPing.Frame = new CGRect(
                _selectMethodsLabel.Frame.X + PADDING, 
                btnY,
                _methodBtnSubnetPing.Bounds.Width,
                _methodBtnSubnetPing.Bounds.Height);

            _methodBtnZeroconf.Frame = new CGRect(_methodBtnSubnetPing.Frame.X, _methodBtnSubnetPing.Frame.Bottom, _methodBtnZeroconf.Bounds.Width, _methodBtnZeroconf.Bounds.Height);
            // The second checkbox column starts one padding to the right of the wider of the first
            // column's two buttons.
            _methodBtnSsdp.Frame = new CGRect(Math.Max(_methodBtnSubnetPing.Frame.Right, _methodBtnZeroconf.Frame.Right) + PADDING, _methodBtnSubnetPing.Frame.Y,
                    _methodBtnSsdp.Bounds.Width,
                    _methodBtnSsdp.Bounds.Height);

            _methodBtnArp.Frame = new CGRect(
                _methodBtnSsdp.Frame.X,
                _methodBtnZeroconf.Frame.Y,
                _methodBtnArp.Bounds.Width,
                _methodBtnArp.Bounds.Height);

            // Keeps the run button on the ARP checkbox row when the space to its right exceeds the
            // button's width; otherwise the button goes on a new line.
            if (Bounds.Width - _methodBtnArp.Frame.Right - PADDING > _toggleRunBtn.Frame.Width)
            {
                // We can fit the toggle button on the same line as the other buttons with a padding
                btnY = _methodBtnArp.Frame.Top;
            }
            else
            {
                // Start a new line for the toggle button
                btnY = _methodBtnArp.Frame.Bottom + 5.5f;
            }

            _toggleRunBtn.Frame = new CGRect(
                Bounds.Width - PADDING - _toggleRunBtn.Bounds.Width,
                btnY,
                _toggleRunBtn.Bounds.Width,
                _toggleRunBtn.Bounds.Height);

            // The table starts one padding below this Y, which is the run button's bottom plus
            // padding. The open-target button is pinned to the bottom-right corner.
            btnY = _toggleRunBtn.Frame.Bottom + PADDING;
            _openTargetBtn.Frame = new CGRect(
                Bounds.Width - _openTargetBtn.Bounds.Width - PADDING,
                Bounds.Height - _openTargetBtn.Bounds.Height - PADDING,
                _openTargetBtn.Bounds.Width,
                _openTargetBtn.Bounds.Height);

            // Summary buttons get frames even when they are not in the view, in non-pro mode.
            _addAllToSummaryBtn.Frame = new CGRect(
                _openTargetBtn.Frame.X - _addAllToSummaryBtn.Bounds.Width - PADDING,
                _openTargetBtn.Frame.Y,
                _addAllToSummaryBtn.Bounds.Width,
                _addAllToSummaryBtn.Bounds.Height);
            
            _addSelectedToSummaryBtn.Frame = new CGRect(
                this._addAllToSummaryBtn.Frame.X - _addSelectedToSummaryBtn.Bounds.Width - PADDING,
                _openTargetBtn.Frame.Y,
                _addSelectedToSummaryBtn.Bounds.Width,
                _addSelectedToSummaryBtn.Bounds.Height);

            _exportToCSVBtn.Frame = new CGRect(
                GetExportToCSVBtnLeft(),
                _addSelectedToSummaryBtn.Frame.Y,
                _exportToCSVBtn.Bounds.Width,
                _exportToCSVBtn.Bounds.Height);

            // The table fills the width minus padding on both sides. It runs from below the run
            // button to one padding above the bottom button row, which shares the open-target
            // button's Y.
            _scrollView.Frame = new CGRect(
                PADDING,
                btnY + PADDING,
                Bounds.Width - PADDING * 2,
                _addSelectedToSummaryBtn.Frame.Top - btnY - PADDING * 2);
            base.ResizeSubviewsWithOldSize(oldSize);
        }

        /// <summary>
        /// Puts the export button left of the open-target button when the summary buttons are
        /// hidden, and left of add-selected when they are shown.
        /// </summary>
        private nfloat GetExportToCSVBtnLeft()
        {
            if (!AppDelegate.Context().IsProMode())
            {
                return this._openTargetBtn.Frame.X - _exportToCSVBtn.Bounds.Width - PADDING;
            }
            else
            {
                return this._addSelectedToSummaryBtn.Frame.X - _exportToCSVBtn.Bounds.Width - PADDING;
            }
        }

        /// <summary>
        /// Table source that delegates rows and counts to the view's callbacks and forwards sort
        /// changes as an event.
        /// </summary>
        private class DeviceTableSource : NSTableViewSource
        {
            private Func<NSTableColumn, int, NSView> _getRow;
            private Func<int> _getRowCount;

            public event Action SortDescriptorsChangedEvent;

            public DeviceTableSource(Func<NSTableColumn, int, NSView> getRow, Func<int> getRowCount)
            {
                _getRow = getRow;
                _getRowCount = getRowCount;
            }

            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                return _getRow(tableColumn, (int)row);
            }

            public override nint GetRowCount(NSTableView tableView)
            {
                return _getRowCount();
            }

            /// <summary>
            /// Called when the user changes the sort, for example by clicking a column header. The
            /// view then rebuilds its sort map and reloads the table.
            /// </summary>
            public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
            {
                SortDescriptorsChangedEvent?.Invoke();
            }
        }
    }
}
