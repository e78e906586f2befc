using System;
using AppKit;
using TraceWindows;

namespace Callbacks
{
    /// <summary>
    /// The base of the context menus (row menu, time-graph menu). The subclass lays out its items in one of the
    /// two hooks, called once when the menu is made: BuildItems adds plain items (A), BuildMenus adds titled
    /// submenus (SetMenuEntries).
    /// </summary>
    public abstract class ContextMenuBase : NSMenu
    {
        protected ContextMenuBase()
        {
            AutoEnablesItems = false;
            // the subclasses' items are field initialisers, so they exist already
            BuildItems();
            BuildMenus();
        }

        protected virtual void BuildItems()
        {
        }

        protected virtual void BuildMenus()
        {
        }

        /// <summary>Adds the items in order.</summary>
        protected void A(NSMenuItem[] items)
        {
            foreach (NSMenuItem item in items)
            {
                AddItem(item);
            }
        }

        /// <summary>Adds each entry as a titled item opening a submenu of its items.</summary>
        protected void SetMenuEntries(MenuEntries[] entries)
        {
            foreach (MenuEntries entry in entries)
            {
                entry.Menu.RemoveAllItems();
                foreach (NSMenuItem item in entry.Items)
                {
                    entry.Menu.AddItem(item);
                }
                entry.Title.Submenu = entry.Menu;
                AddItem(entry.Title);
            }
        }
    }

    /// <summary>A titled submenu of a context menu: the item shown, the submenu it opens and that submenu's items.</summary>
    public class MenuEntries
    {
        public MenuEntries(MenuItemGroup menu, NSMenuItem title, NSMenuItem[] items)
        {
            Menu = menu;
            Title = title;
            Items = items ?? Array.Empty<NSMenuItem>();
        }

        public MenuItemGroup Menu { get; }

        public NSMenuItem Title { get; }

        public NSMenuItem[] Items { get; }
    }
}
