using System;
using AppKit;
using AppShell;
using CoreGraphics;
using HubServer;
using Seldevel.Model;
using Seldevel.Settings;

namespace IxdaRex.Mac
{
    /// <summary>
    /// Builds a trace window's grid view: the scroll view holding the hop table, the notice bar above it and
    /// the target search bar, both hidden until shown.
    /// </summary>
    public class TraceGridController : NSViewController
    {
        private readonly GridType gridType;
        private readonly DisplaySettings displaySettings;
        private readonly ColumnSet columns;
        private readonly ColumnSet roundTripColumns;
        private readonly HostService hostService;

        public TraceGridController(GridType gridType, DisplaySettings displaySettings, ColumnSet columns, ColumnSet roundTripColumns, HostService hostService)
        {
            this.gridType = gridType;
            this.displaySettings = displaySettings;
            this.columns = columns;
            this.roundTripColumns = roundTripColumns;
            this.hostService = hostService;
            LoadView();
        }

        public new TraceGridView View
        {
            get => (TraceGridView)base.View;
            set => base.View = value;
        }

        public HostService GetHostService() => hostService;

        public override void LoadView()
        {
            if (base.View is TraceGridView)
                return;
            var frame = new CGRect(0, 0, 600, 300);
            var view = new TraceGridView { Frame = frame };
            view.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

            view.TableView = new TraceGridTableView(gridType, displaySettings, columns, roundTripColumns);
            view.ScrollView = new NSScrollView(frame)
            {
                HasVerticalScroller = true,
                HasHorizontalScroller = true,
                AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
                DocumentView = view.TableView
            };
            view.AddSubview(view.ScrollView);

            view.NoticeBarView = new NoticeBar(new CGRect(0, 0, frame.Width, 26));
            view.AddSubview(view.NoticeBarView);

            view.TargetSearchView = new SearchBarView(new CGRect(0, 0, frame.Width, SearchBarView.ButtonHeight)) { Hidden = true };
            view.AddSubview(view.TargetSearchView);

            View = view;
            view.ResizeSubviewsWithOldSize(frame.Size);
        }
    }
}
