using System;
using AppKit;

namespace GraphWidgets
{
    /// <summary>
    /// A menu entry for a stored item (a session, a shared link): a menu item titled with the item's
    /// target, its date as tool tip, placed in a menu. The item's Activated is the entry's.
    /// </summary>
    public class Iw
    {
        private readonly NSMenu menu;
        private readonly NSMenuItem menuItem;

        public Iw(NSMenu menu, NSMenuItem menuItem, string target, DateTime date)
        {
            this.menu = menu;
            this.menuItem = menuItem ?? new NSMenuItem();
            Target = target ?? string.Empty;
            Date = date;
            this.menuItem.Title = Target;
            this.menuItem.ToolTip = date == default(DateTime) ? string.Empty : date.ToString();
            if (this.menu != null && this.menu.IndexOf(this.menuItem) < 0)
            {
                this.menu.AddItem(this.menuItem);
            }
        }

        public string Target { get; }

        public DateTime Date { get; }

        public NSMenu GetMenu() => menu;

        public NSMenuItem GetMenuItem() => menuItem;

        /// <summary>Takes the entry out of its menu.</summary>
        public void Remove()
        {
            if (menu != null && menu.IndexOf(menuItem) >= 0)
            {
                menu.RemoveItem(menuItem);
            }
        }
    }
}
