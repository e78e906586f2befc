using System;
using AppKit;
using CoreGraphics;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The split view of a trace window between the hop grid (top) and the time graphs (bottom). It tells
    /// <see cref="SplitterResized"/> each time its panes are laid out again (divider moved, window resized).
    /// </summary>
    public class MainGraphSplitView : NSSplitView
    {
        public event Action<MainGraphSplitView> SplitterResized;

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);
            SplitterResized?.Invoke(this);
        }

        public override void SetFrameSize(CGSize newSize)
        {
            base.SetFrameSize(newSize);
            SplitterResized?.Invoke(this);
        }
    }

    /// <summary>The split view between the grid-and-graphs pane and the user alert side panel.</summary>
    public class UserAlertSplitView : NSSplitView
    {
    }
}
