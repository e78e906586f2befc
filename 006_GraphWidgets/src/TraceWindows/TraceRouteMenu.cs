using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Seldevel.Controller;

namespace TraceWindows
{
    /// <summary>
    /// The traceroute submenu of a host row menu (Pro): trace only the final hop, or the full route,
    /// for the sessions of the selected rows. The checkmark shows the sessions' current choice.
    /// </summary>
    public class TraceRouteMenu : NSMenu
    {
        private readonly ItemListProvider hostProvider;

        public NSMenuItem FinalHopItem { get; }

        public NSMenuItem FullRouteItem { get; }

        public TraceRouteMenu(ItemListProvider provider)
        {
            hostProvider = provider;
            FinalHopItem = new NSMenuItem(LocalizationResources.Strings.TraceGraphRowMenuTraceFinalHopOnly);
            FinalHopItem.Activated += (sender, args) => SetFullRoute(false);
            FullRouteItem = new NSMenuItem(LocalizationResources.Strings.TraceGraphRowMenuTraceFullRoute);
            FullRouteItem.Activated += (sender, args) => SetFullRoute(true);
            AddItem(FinalHopItem);
            AddItem(FullRouteItem);
            Delegate = new RouteMenuDelegate(this);
        }

        /// <summary>The sessions (collectors) of the selected rows, each once.</summary>
        private List<ICollector> SelectedSessions() =>
            (hostProvider?.Invoke() ?? Array.Empty<Callbacks.GridRow>())
                .Select(row => row?.RowItem()?.Session)
                .Where(session => session != null)
                .GroupBy(session => session.CollectorID)
                .Select(group => group.First())
                .ToList();

        /// <summary>Sets the checkmarks and enables the items for the current selection.</summary>
        public void RefreshState()
        {
            var sessions = SelectedSessions();
            bool any = sessions.Count > 0;
            bool full = any && sessions.All(session => session.IsTracingFullRoute);
            bool finalOnly = any && sessions.All(session => !session.IsTracingFullRoute);
            FinalHopItem.Enabled = any;
            FullRouteItem.Enabled = any;
            FullRouteItem.State = full ? NSCellStateValue.On : NSCellStateValue.Off;
            FinalHopItem.State = finalOnly ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        private async void SetFullRoute(bool fullRoute)
        {
            try
            {
                foreach (var session in SelectedSessions())
                {
                    if (session.IsTracingFullRoute != fullRoute)
                        await session.AdjustRouteAsync(fullRoute);
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
            RefreshState();
        }

        private sealed class RouteMenuDelegate : NSMenuDelegate
        {
            private readonly TraceRouteMenu owner;

            public RouteMenuDelegate(TraceRouteMenu owner) { this.owner = owner; }

            public override void MenuWillOpen(NSMenu menu) => owner.RefreshState();
        }
    }
}
