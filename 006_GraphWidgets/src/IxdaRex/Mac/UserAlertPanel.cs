using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The side panel of a trace window (365 px wide, right of the grid) listing the hops of the trace whose
    /// alerts the user follows: every graphed row, the selected ones first. While inactive it keeps its rows.
    /// </summary>
    public class UserAlertPanel : NSView
    {
        private readonly List<TraceRow> rows = new List<TraceRow>();
        private readonly List<TraceRow> selectedRows = new List<TraceRow>();
        private readonly NSView list = new NSView(new CGRect(0, 0, 365, 400));
        private bool active = true;

        public UserAlertPanel() : base(new CGRect(0, 0, 365, 400))
        {
            AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.MinXMargin;
            AddSubview(list);
        }

        public override bool IsFlipped => true;

        public IReadOnlyList<TraceRow> Rows => rows;

        public IReadOnlyList<TraceRow> SelectedRows => selectedRows;

        public bool IsActive() => active;

        /// <summary>An inactive panel (being removed) ignores row updates.</summary>
        public void SetActive(bool value) => active = value;

        public void SetRows(IEnumerable<TraceRow> all, IEnumerable<TraceRow> selected)
        {
            if (!active)
                return;
            rows.Clear();
            selectedRows.Clear();
            if (selected != null)
                selectedRows.AddRange(selected.Where(r => r != null));
            if (all != null)
                rows.AddRange(selectedRows.Concat(all.Where(r => r != null && !selectedRows.Contains(r))));
            Rebuild();
        }

        private void Rebuild()
        {
            foreach (var view in list.Subviews.ToArray())
                view.RemoveFromSuperview();
            nfloat y = 0;
            foreach (var row in rows)
            {
                var label = NSTextField.CreateLabel(row.GetHost()?.PreferredName ?? string.Empty);
                label.Frame = new CGRect(8, y, Frame.Width - 16, 20);
                list.AddSubview(label);
                y += 22;
            }
            NeedsDisplay = true;
        }
    }
}
