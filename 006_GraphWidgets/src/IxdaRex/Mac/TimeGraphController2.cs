using System;
using System.Collections.Generic;
using System.Linq;
using App.Common;
using AppKit;
using AppShell;
using Callbacks;
using CoreGraphics;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace IxdaRex.Mac
{
    /// <summary>What changed in the set of time graphs: the host added or removed and its collector.</summary>
    public class AlertsChangedEventArgs : EventArgs
    {
        public AlertsChangedEventArgs(ConnectionSettings change, int count)
        {
            Change = change;
            Count = count;
        }

        /// <summary>The host service's note of the change (host, collector, added or removed).</summary>
        public ConnectionSettings Change { get; }

        /// <summary>How many time graphs there are now.</summary>
        public int Count { get; }
    }

    /// <summary>
    /// The time graph pane of a trace or summary window: one graph per host the host service shows, stacked in
    /// a holder view inside a scroll view. It passes comment commands to its owner, tells it when the set of
    /// graphs changes and when a graph's host is picked, and lays the graphs out again when needed.
    /// </summary>
    public class TimeGraphController2 : NSViewController
    {
        private readonly HostService hostService;
        private readonly DisplaySettings displaySettings;
        private readonly FlippedScrollView scrollView;
        private Action<ICollector, IComment, CommentAction> commentHandler;
        private Action<AlertsChangedEventArgs> alertsChanged;
        private ProgressHandler hostPicked;
        private bool followsSelection = true;

        /// <summary>The graphs picked to be shown when <see cref="bYC"/> is set (a summary's "show time graphs").</summary>
        public List<AxisTickCalculator> bYB = new List<AxisTickCalculator>();

        /// <summary>Whether only the graphs in <see cref="bYB"/> are shown.</summary>
        public bool bYC;

        public TimeGraphController2(HostService hostService, DisplaySettings displaySettings)
        {
            this.hostService = hostService;
            this.displaySettings = displaySettings;
            scrollView = new FlippedScrollView();
            View = new GraphHolderView(this) { Frame = new CGRect(0, 0, 600, 200) };
            scrollView.DocumentView = View;
            hostService?.AddCollectorChanged(OnHostsChanged);
        }

        public new GraphHolderView View
        {
            get => (GraphHolderView)base.View;
            set => base.View = value;
        }

        public FlippedScrollView GetScrollView() => scrollView;

        public GraphHolderView GetGraph() => View;

        public DisplaySettings GetDisplaySettings() => displaySettings;

        /// <summary>The graphs laid out now: every host's, or only the picked ones.</summary>
        public List<AxisTickCalculator> GetShownGraphs()
        {
            var all = hostService?.GetTraces().ToList() ?? new List<AxisTickCalculator>();
            if (bYC)
                return all.Where(g => bYB.Contains(g)).ToList();
            return all;
        }

        public void SetCommentHandler(Action<ICollector, IComment, CommentAction> handler) => commentHandler = handler;

        public void SetAlertsChangedHandler(Action<AlertsChangedEventArgs> handler) => alertsChanged = handler;

        /// <summary>A comment on a graph's timeline is added, changed or deleted (the graph menu's commands).</summary>
        public void ApplyComment(ICollector collector, IComment comment, CommentAction action)
        {
            if (collector == null || comment == null)
                return;
            commentHandler?.Invoke(collector, comment, action);
        }

        /// <summary>Adds a handler told the target name and host id of a graph the user picks.</summary>
        public void AddProgressHandler(ProgressHandler handler) => hostPicked += handler;

        public void RemoveProgressHandler(ProgressHandler handler) => hostPicked -= handler;

        public void A(ProgressHandler handler) => AddProgressHandler(handler);

        public void a(ProgressHandler handler) => RemoveProgressHandler(handler);

        /// <summary>Whether the graphs follow the grid's selection.</summary>
        public void A(bool value) => followsSelection = value;

        public bool FollowsSelection() => followsSelection;

        /// <summary>The user picks a graph: the owner selects its row.</summary>
        public void PickGraph(AxisTickCalculator graph)
        {
            if (graph?.Host == null)
                return;
            hostPicked?.Invoke(graph.Collector?.CollectorID, graph.Host.HostID);
        }

        /// <summary>Shows the graph of the host over the span given.</summary>
        public void SetTimeFrame(IHost host, TimeScale frame)
        {
            var graph = host == null ? null : hostService?.GetTrace(host);
            if (graph == null)
                return;
            View.ScrollToGraph(graph);
            View.NeedsDisplay = true;
        }

        /// <summary>Lays the graphs out again (after the window's bars or the graph set changed).</summary>
        public void PerformWorkIfApplicable()
        {
            View.ResetLayout();
        }

        public void Relayout() => View.ResetLayout();

        /// <summary>The configuration changed: graphs are laid out and drawn again.</summary>
        public void c()
        {
            View.ResetLayout();
            View.RefreshGraphs();
        }

        private void OnHostsChanged(ConnectionSettings change)
        {
            BeginInvokeOnMainThread(() =>
            {
                if (change != null && !change.GetIsActive())
                    bYB.RemoveAll(g => g.Host == null || g.Host.HostID == change.GetRetryCount());
                View.ResetLayout();
                alertsChanged?.Invoke(new AlertsChangedEventArgs(change, hostService?.GetHostCount() ?? 0));
            });
        }
    }

    /// <summary>
    /// The view holding a window's time graphs, stacked top to bottom with equal heights.
    /// </summary>
    public class GraphHolderView : NSView
    {
        public const float MinimumGraphHeight = 60f;

        private readonly TimeGraphController2 owner;
        private readonly List<AxisTickCalculator> laidOut = new List<AxisTickCalculator>();
        private readonly Dictionary<AxisTickCalculator, CGRect> frames = new Dictionary<AxisTickCalculator, CGRect>();

        public GraphHolderView(TimeGraphController2 owner)
        {
            this.owner = owner;
            WantsLayer = true;
        }

        public override bool IsFlipped => true;

        /// <summary>The graphs laid out, top to bottom.</summary>
        public IReadOnlyList<AxisTickCalculator> Graphs => laidOut;

        /// <summary>The frame a graph is drawn in.</summary>
        public CGRect GetGraphFrame(AxisTickCalculator graph) => frames.TryGetValue(graph, out var frame) ? frame : CGRect.Empty;

        /// <summary>The room the graphs have (their pixel height); the host service compares it per graph.</summary>
        public long GetSampleCount() => (long)Math.Max(0, (double)VisibleHeight());

        private nfloat VisibleHeight()
        {
            var clip = Superview;
            return clip != null && clip.Frame.Height > 0 ? clip.Frame.Height : Frame.Height;
        }

        public void ResetLayout()
        {
            laidOut.Clear();
            frames.Clear();
            laidOut.AddRange(owner.GetShownGraphs().OrderBy(g => g.Host?.HostID ?? 0));
            nfloat width = Superview != null && Superview.Frame.Width > 0 ? Superview.Frame.Width : Frame.Width;
            nfloat available = VisibleHeight();
            nfloat each = laidOut.Count == 0 ? 0 : (nfloat)Math.Max(MinimumGraphHeight, (double)available / laidOut.Count);
            nfloat y = 0;
            foreach (var graph in laidOut)
            {
                frames[graph] = new CGRect(0, y, width, each);
                y += each;
            }
            SetFrameSize(new CGSize(width, (nfloat)Math.Max((double)y, (double)available)));
            NeedsLayout = false;
            NeedsDisplay = true;
        }

        public void RefreshGraphs()
        {
            NeedsDisplay = true;
        }

        public void ScrollToGraph(AxisTickCalculator graph)
        {
            if (!frames.TryGetValue(graph, out var frame))
                ResetLayout();
            if (frames.TryGetValue(graph, out frame))
                ScrollRectToVisible(frame);
        }

        public override void Layout()
        {
            base.Layout();
            ResetLayout();
        }

        public override void MouseDown(NSEvent theEvent)
        {
            var point = ConvertPointFromView(theEvent.LocationInWindow, null);
            var graph = laidOut.FirstOrDefault(g => frames.TryGetValue(g, out var f) && f.Contains(point));
            if (graph != null)
                owner.PickGraph(graph);
        }
    }
}
