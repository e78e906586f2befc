/*
 * Builds the context menu for host rows in a trace grid and carries out its actions on the rows
 * currently selected. BuildMenu creates a top submenu, titled with the selected host's name, that
 * holds the copy, rename, custom-column and DNS items. It then adds a trace toggle and, in pro
 * mode, a traceroute submenu. Each handler reads the selection fresh through the provider
 * delegate, acts on the first row or on every row that has a session, and shows any exception in
 * an error dialog. RefreshMenuState and UpdateToggleTitle recompute titles and enabled state from
 * that same selection.
 */
using System;
using System.Linq;
using AppKit;
using AppShell;
using App.StringTables;
using Callbacks;
using a;
using e;

namespace TraceWindows
{
    /// <summary>
    /// The constructor only stores its dependencies, so every menu property stays null until a
    /// subclass calls BuildMenu.
    /// </summary>
    public abstract class TraceMenuBase
    {
        public MenuItemGroup MainMenu { get; protected set; }

        public NSMenuItem AppMenuItem { get; protected set; }

        public NSMenu AppSubmenu { get; protected set; }

        public NSMenuItem CopyNameMenuItem { get; protected set; }

        public NSMenuItem RenameHostMenuItem { get; protected set; }

        public NSMenuItem ResolveDnsMenuItem { get; protected set; }

        public NSMenuItem SpareMenuItem { get; protected set; }

        public NSMenu SpareSubmenu { get; protected set; }

        public NSMenuItem CopyAddressMenuItem { get; protected set; }

        public NSMenuItem ToggleTraceMenuItem { get; protected set; }

        public NSMenuItem TraceRouteMenuItem { get; protected set; }

        public TraceRouteMenu TraceRouteSubmenu { get; protected set; }

        public NSMenuItem TraceFinalHopMenuItem { get; protected set; }

        public NSMenuItem TraceFullRouteMenuItem { get; protected set; }

        /// <summary>
        /// The provider is invoked on each read, so this always reflects the current selection and
        /// is null when nothing is selected.
        /// </summary>
        public GridRow SelectedHost => this.hostProvider().FirstOrDefault();

        /// <summary>
        /// This is called as a delegate wherever the selection is needed, and every handler calls
        /// it again instead of caching the rows.
        /// </summary>
        protected ItemListProvider hostProvider;
        protected HostService hostService;

        /// <summary>
        /// Neither argument is used until BuildMenu or a handler runs, so both must be valid by
        /// then.
        /// </summary>
        public TraceMenuBase( ItemListProvider provider, HostService service )
        {

            hostProvider = provider;
            hostService = service;
        }

        /// <summary>
        /// Items are added in display order: the host submenu, a separator, the trace toggle, a
        /// separator, and then the pro-only traceroute entries.
        /// </summary>
        protected void BuildMenu()
        {

            // Every other property is assigned below, so any later call before this method runs
            // would hit null items.
            this.MainMenu = new MenuItemGroup( null, null );
            this.AppMenuItem = new NSMenuItem();

            var appMenuItem = this.AppMenuItem;

            NSMenu appSubmenu;
            // The local and the property refer to the same menu, so the items added later through
            // AppSubmenu appear under AppMenuItem.
            this.AppSubmenu = appSubmenu = new NSMenu();

            appMenuItem.Submenu = appSubmenu;

            this.MainMenu.AddItem( this.AppMenuItem );

            #region Copy Address

            this.CopyAddressMenuItem = new NSMenuItem( StringCache.CopyAddressTitle() );
            this.CopyAddressMenuItem.Activated += OnCopyAddressClick;
            this.AppSubmenu.AddItem( this.CopyAddressMenuItem );

            #endregion

            #region Copy Name

            this.CopyNameMenuItem = new NSMenuItem( StringCache.CopyNameTitle() );
            this.CopyNameMenuItem.Activated += OnCopyNameClick;
            this.AppSubmenu.AddItem( this.CopyNameMenuItem );

            #endregion

            #region Rename Host

            this.RenameHostMenuItem = new NSMenuItem( LocalizationResources.Strings.HostRenameMenu );
            this.RenameHostMenuItem.Activated += OnRenameHostClick;
            this.AppSubmenu.AddItem( this.RenameHostMenuItem );

            #endregion

            #region Custom Columns

            // One item is added per stored custom column, read only once here, so a column added
            // later does not appear until the menu is built again.
            foreach( var columnName in AppDelegate.GetSettingStorage().GetCustomColumnNames() )
            {

                var columnMenuItem = new NSMenuItem( StringCache.CustomColumnPrefix() + columnName + StringCache.CustomColumnSuffix() );
                // C# gives each foreach iteration its own columnName, so every item edits its own
                // column and not the last one. For example, a column "Owner" gets the title prefix
                // + "Owner" + suffix.
                columnMenuItem.Activated += (_, __) => { EditColumnValue( columnName ); };
                this.AppSubmenu.AddItem( columnMenuItem );
            }

            #endregion

            #region Resolve DNS

            this.ResolveDnsMenuItem = new NSMenuItem( StringCache.ResolveDnsTitle() );
            this.ResolveDnsMenuItem.Activated += OnResolveDnsClick;
            this.AppSubmenu.AddItem( this.ResolveDnsMenuItem );

            #endregion

            // This separator goes on MainMenu, not in the host submenu, so it splits the submenu
            // entry from the trace toggle.
            this.MainMenu.AddItem( NSMenuItem.SeparatorItem );

            #region Toggle Trace

            this.ToggleTraceMenuItem = new NSMenuItem( StringCache.ToggleTraceTitle() );
            this.ToggleTraceMenuItem.Activated += OnToggleTraceClick;
            this.MainMenu.AddItem( this.ToggleTraceMenuItem );

            #endregion

            this.MainMenu.AddItem( NSMenuItem.SeparatorItem );

            // Without a pro license the traceroute, final-hop and full-route properties are left
            // null, so code reading them must allow for that.
            if (AppDelegate.License.IsProMode())
            {


                #region Traceroute

                this.TraceRouteMenuItem = new NSMenuItem( StringCache.TraceRouteTitle() );
                var traceRouteMenuItem = this.TraceRouteMenuItem;

                TraceRouteMenu traceRouteSubmenu;
                // The submenu gets the same provider delegate, so it sees the same selection as
                // this menu.
                this.TraceRouteSubmenu = traceRouteSubmenu = new TraceRouteMenu( this.hostProvider );

                traceRouteMenuItem.Submenu = traceRouteSubmenu;

                this.MainMenu.AddItem( this.TraceRouteMenuItem );

                #endregion

                this.MainMenu.AddItem( NSMenuItem.SeparatorItem );

                #region Manual Traceroute

                // Both manual-trace items share one handler, which tells them apart by their title
                // text.
                this.TraceFinalHopMenuItem = new NSMenuItem( LocalizationResources.Strings.TraceGraphRowMenuTraceFinalHopOnly );
                this.TraceFinalHopMenuItem.Activated += OnManualTraceClick;

                this.TraceFullRouteMenuItem = new NSMenuItem( LocalizationResources.Strings.TraceGraphRowMenuTraceFullRoute );
                this.TraceFullRouteMenuItem.Activated += OnManualTraceClick;

                #endregion

            }

            this.MainMenu.A( new Action( RefreshMenuState ) );
            this.MainMenu.A( new Action( UpdateToggleTitle ) );

        }

        /// <summary>
        /// With no selection, the top entry is given an empty title and the toggle is disabled.
        /// </summary>
        public virtual void RefreshMenuState()
        {

            var selectedHost = this.SelectedHost;

            if (( selectedHost != null ))
            {

                // The top submenu's title is the first selected host's preferred name.
                this.AppMenuItem.Title = selectedHost.RowItem().Host().PreferredName;
                this.ToggleTraceMenuItem.Enabled = true;

            }
            else
            {

                this.AppMenuItem.Title = string.Empty;
                this.ToggleTraceMenuItem.Enabled = false;

            }
        }

        /// <summary>
        /// Only rows with a session and a non-empty host are counted. The first such row decides
        /// whether the title reads "active" or "inactive", and the count picks the singular or
        /// plural form.
        /// </summary>
        public virtual void UpdateToggleTitle()
        {
            // Both null-conditional steps skip rows whose item or session is missing, so null rows
            // in the selection are tolerated here.
            var namedHosts = this.hostProvider().Where( target => target?.RowItem()?.Session != null && !target.RowItem().Host().IsEmpty() ).ToList();

            if (namedHosts.Count == 0)
            {
                this.ToggleTraceMenuItem.Enabled = false;

                return;
            }

            this.ToggleTraceMenuItem.Enabled = true;

            // For example, if three hosts are counted and the first one is tracing, the title
            // becomes the active-multiple text.
            if (this.hostService.IsTracing(namedHosts.FirstOrDefault()?.RowItem()))
            {
                if (namedHosts.Count == 1)
                {
                    this.ToggleTraceMenuItem.Title = StringCache.ToggleTraceActiveSingleTitle();
                }
                else
                {
                    this.ToggleTraceMenuItem.Title = StringCache.ToggleTraceActiveMultipleTitle();
                }

            }
            else
            {
                if (namedHosts.Count == 1)
                {
                    this.ToggleTraceMenuItem.Title = StringCache.ToggleTraceInactiveSingleTitle();
                }
                else
                {
                    this.ToggleTraceMenuItem.Title = StringCache.ToggleTraceInactiveMultipleTitle();
                }
            }
        }

        /// <summary>
        /// The first target's state sets the direction for the whole selection: if it is tracing,
        /// every target is stopped; otherwise every target is started.
        /// </summary>
        private async void OnToggleTraceClick(object sender, EventArgs args)
        {
            try
            {
                var targets = this.hostProvider().Where( target => target?.RowItem()?.Session != null );

                if (targets.Any())
                {
                    // A single direction is decided before the loop, so hosts with mixed states
                    // end up all on or all off.
                    var startTracing = true;

                    if (this.hostService.IsTracing(targets.FirstOrDefault()?.RowItem()))
                    {
                        startTracing = false;
                    }

                    // Starts are awaited one at a time, and any exception ends the loop, so later
                    // targets keep their earlier state.
                    foreach (var target in targets)
                    {
                        if (startTracing)
                        {
                            await this.hostService.StartTracingAsync( target.RowItem().Host(), target.RowItem().Session.CollectorID );
                        }
                        else
                        {
                            this.hostService.StopTracing( target.RowItem().Host().HostID, target.RowItem().Session.CollectorID );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user rather than rethrown, because nothing awaits an
                // async void handler.
                ExceptionReporter.Instance.ShowErrorDialog( ex );
            }
        }

        /// <summary>
        /// This handler and the name-copy handler act only on the first selected row and do nothing
        /// when the selection is empty.
        /// </summary>
        private void OnCopyAddressClick(object sender, EventArgs args)
        {
            var row = this.hostProvider().FirstOrDefault();

            if (row != null)
            {
                PasteboardHelper.CopyToPasteboard( row.RowItem().AddressText );
            }
        }

        private void OnCopyNameClick(object sender, EventArgs args)
        {
            var row = this.hostProvider().FirstOrDefault();

            if ( row != null )
            {
                PasteboardHelper.CopyToPasteboard( row.RowItem().Host().PreferredName );
            }
        }

        /// <summary>
        /// The host's DNS name is resolved again through its row's session; rows without a session
        /// are ignored.
        /// </summary>
        private async void OnResolveDnsClick(object sender, EventArgs args)
        {
            try
            {
                var row = this.hostProvider().FirstOrDefault();

                // The null checks run in order, so a missing row, row item or session each end the
                // handler quietly.
                if (row?.RowItem()?.Session != null)
                {

                    await row.RowItem().Session.ReResolveDnsNameAsync( row.RowItem().Host().HostID );
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog( ex );
            }
        }

        /// <summary>
        /// The current preferred name is pre-filled in the prompt, and the session is asked to
        /// rename the host only when the user confirms.
        /// </summary>
        private async void OnRenameHostClick(object sender, EventArgs args)
        {
            try
            {

                var row = this.hostProvider().FirstOrDefault();

                if ( row?.RowItem()?.Session != null )
                {

                    var result = await PromptDialog.ShowAsync( StringCache.RenameHostPrompt()
                                                             , StringCache.DialogOkText()
                                                             , StringCache.DialogCancelText()
                                                             , null
                                                             , row?.RowItem()?.Host().PreferredName );

                    // RowItem() is called again after the dialog closes, so it is checked once
                    // more before its session is used.
                    if ( result.Confirmed &&
                         row.RowItem() != null )
                    {

                        await row.RowItem().Session.RenameHostAsync( row.RowItem().Host().HostID
                                                                 , result.Value );
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog( ex );
            }
        }

        /// <summary>
        /// The prompt is pre-filled with the host's stored value for this column, and the edited
        /// text is saved only when the user confirms.
        /// </summary>
        private async void EditColumnValue( string columnName )
        {
            try
            {
                var row = this.hostProvider().FirstOrDefault();

                if (row?.RowItem()?.Session != null &&
                    row?.RowItem()?.Host() != null )
                {

                    // The id is read before the dialog opens, so the value is saved for the host
                    // that was selected when the item was clicked.
                    var hostId = row.RowItem().Host().HostID;

                    var result = await PromptDialog.ShowAsync( StringCache.CustomColumnPrefix() + columnName
                        , StringCache.DialogOkText()
                        , StringCache.DialogCancelText()
                        , null
                        , row.RowItem().Session.GetCustomValue( hostId, columnName ) );

                    // Cancelling leaves the stored value unchanged.
                    if ( result.Confirmed )
                    {
                        await row.RowItem().Session.SetCustomValueAsync( hostId
                            , columnName
                            , result.Value );
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog( ex );
            }
        }

        /// <summary>
        /// The clicked item's title decides whether only the final hop or the full route is traced.
        /// Each selected row with a session then gets a route adjustment stamped with the current
        /// UTC time and a matching comment.
        /// </summary>
        private async void OnManualTraceClick( object sender, EventArgs args )
        {
            try
            {
                var menuItem = sender as NSMenuItem;

                if (menuItem != null)
                {
                    // The title is lowercased before the keyword test, so the test ignores case.
                    // For example, a title that contains the keyword gives finalHopOnly = true.
                    var finalHopOnly = menuItem.Title.ToLowerInvariant().Contains( StringCache.FinalHopKeyword() );

                    var targets = this.hostProvider().Where( target => target?.RowItem()?.Session != null );

                    var comment = finalHopOnly ? LocalizationResources.Strings.ManualTraceFinalHopComment : LocalizationResources.Strings.ManualTraceFullRouteComment;

                    foreach ( var target in targets )
                    {
                        // The first argument is the inverse of finalHopOnly: the full-route item
                        // passes true and the final-hop item passes false. Each call is awaited in
                        // turn, so an exception skips the remaining rows.
                        await target.RowItem().Session.AdjustRouteAsync( !finalHopOnly
                                                                     , new global::Collector.CommentRecord( DateTime.UtcNow, comment ) );
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog( ex );
            }
        }
    }
}
