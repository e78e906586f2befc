using System;
using AppKit;

namespace TraceWindows
{
    /// <summary>
    /// A menu (a context menu, a submenu, the status item's menu) that calls its handlers just before it opens,
    /// so the owner can bring item titles and states up to date (A(Action) adds one).
    /// </summary>
    public class MenuItemGroup : NSMenu
    {
        private Action willOpen;

        public MenuItemGroup(string title, Action willOpen) : base(title ?? string.Empty)
        {
            this.willOpen = willOpen;
            Delegate = new OpenWatcher(this);
        }

        /// <summary>Adds a handler called each time the menu is about to open.</summary>
        public void A(Action handler) => willOpen += handler;

        public void RemoveWillOpen(Action handler) => willOpen -= handler;

        private sealed class OpenWatcher : NSMenuDelegate
        {
            private readonly MenuItemGroup owner;

            public OpenWatcher(MenuItemGroup owner)
            {
                this.owner = owner;
            }

            public override void MenuWillOpen(NSMenu menu) => owner.willOpen?.Invoke();
        }
    }
}
