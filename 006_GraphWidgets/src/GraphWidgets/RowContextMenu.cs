using System;
using System.Linq;
using AppKit;
using TraceWindows;

namespace GraphWidgets
{
    /// <summary>
    /// The context menu of a summary window's rows: the trace-row menu (copy, rename, DNS, tracing)
    /// followed by the summary's own items. The window subscribes to each item's Activated: open the
    /// trace window (E), pause (B), resume (b), start (C), remove from the summary (a), restart (c),
    /// show the time graphs (D) and find (d).
    /// </summary>
    public class RowContextMenu : TraceMenuBase
    {
        private readonly NSMenuItem openTraceItem = new NSMenuItem(LocalizationResources.Strings.SummaryRowMenuOpenTrace);
        private readonly NSMenuItem pauseItem = new NSMenuItem(LocalizationResources.Strings.SummaryRowMenuPause);
        private readonly NSMenuItem resumeItem = new NSMenuItem(LocalizationResources.Strings.SummaryRowMenuResume);
        private readonly NSMenuItem startItem = new NSMenuItem(LocalizationResources.Strings.SummaryRowMenuStart);
        private readonly NSMenuItem removeItem = new NSMenuItem(LocalizationResources.Strings.SummaryRowMenuRemove);
        private readonly NSMenuItem restartItem = new NSMenuItem(LocalizationResources.Strings.SummaryRowMenuRestart);
        private readonly NSMenuItem showTimeGraphsItem = new NSMenuItem(LocalizationResources.Strings.SummaryRowMenuShowTimeGraphs);
        private readonly NSMenuItem findItem = new NSMenuItem(LocalizationResources.Strings.SummaryRowMenuFind);

        private bool allTargets;

        public RowContextMenu(ItemListProvider provider, HostService service) : base(provider, service)
        {
            BuildMenu();
            MainMenu.AddItem(NSMenuItem.SeparatorItem);
            MainMenu.AddItem(openTraceItem);
            MainMenu.AddItem(showTimeGraphsItem);
            MainMenu.AddItem(NSMenuItem.SeparatorItem);
            MainMenu.AddItem(startItem);
            MainMenu.AddItem(pauseItem);
            MainMenu.AddItem(resumeItem);
            MainMenu.AddItem(restartItem);
            MainMenu.AddItem(NSMenuItem.SeparatorItem);
            MainMenu.AddItem(removeItem);
            MainMenu.AddItem(NSMenuItem.SeparatorItem);
            MainMenu.AddItem(findItem);
        }

        public NSMenuItem E() => openTraceItem;

        public NSMenuItem B() => pauseItem;

        public NSMenuItem b() => resumeItem;

        public NSMenuItem C() => startItem;

        public NSMenuItem a() => removeItem;

        public NSMenuItem c() => restartItem;

        public NSMenuItem D() => showTimeGraphsItem;

        public NSMenuItem d() => findItem;

        /// <summary>
        /// Tells the menu whether the summary shows all targets: such a summary follows the running
        /// collectors, so a row can't be removed from it.
        /// </summary>
        public void A(bool isAllTargets)
        {
            allTargets = isAllTargets;
            RefreshMenuState();
        }

        public override void RefreshMenuState()
        {
            base.RefreshMenuState();
            var rows = hostProvider().Where(row => row != null).ToList();
            bool any = rows.Count > 0;
            openTraceItem.Enabled = any;
            showTimeGraphsItem.Enabled = any;
            startItem.Enabled = any;
            pauseItem.Enabled = any;
            resumeItem.Enabled = any;
            restartItem.Enabled = any;
            removeItem.Enabled = any && !allTargets;
            removeItem.Hidden = allTargets;
        }
    }
}
