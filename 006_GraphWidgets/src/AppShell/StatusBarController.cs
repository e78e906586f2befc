/*
 * Keeps one menu-bar status item in step with the IconInToolTray setting and hangs a show/hide and
 * quit menu on it. Initialize makes a new controller the shared instance, first removing any icon
 * the previous one holds. Refresh either calls Initialize or reapplies the setting to the existing
 * instance. The constructor builds the menu before applying the setting, because CreateStatusItem
 * attaches that menu to the new item.
 */
using System;
using Foundation;
using AppKit;
using LocalizationResources;
using App.StringTables;
using Callbacks;
using TraceWindows;

namespace AppShell
{
    public class StatusBarController
    {
        public static StatusBarController Instance() { return _instance; }
        private static void SetInstance(StatusBarController value) { _instance = value; }


        #region TrayIconEnabled

        public bool TrayIconEnabled()
        {
            return _trayIconEnabled;
        }

        /// <summary>
        /// Creates an item only when enabling with none present, and removes it only when disabling
        /// with one present. Repeated calls with the same value change nothing; for example, true
        /// with an existing item leaves it untouched.
        /// </summary>
        public void SetTrayIconEnabled(bool value)
        {
            _trayIconEnabled = value;
            if (TrayIconEnabled() && StatusItem() == null)
                CreateStatusItem();
            else if (!TrayIconEnabled() && StatusItem() != null)
            {
                NSStatusBar.SystemStatusBar.RemoveStatusItem(StatusItem());
                // Clearing the reference lets a later enable create a fresh item.
                SetStatusItem(null);
            }
        }


        #endregion


        #region StatusItem

        public NSStatusItem StatusItem()
        {
            return _statusItem;
        }

        private void SetStatusItem(NSStatusItem value)
        {
            _statusItem = value;
        }

        #endregion


        #region Menu

        public MenuItemGroup Menu()
        {
            return _menu;
        }

        private void SetMenu(MenuItemGroup value)
        {
            _menu = value;
        }

        #endregion


        #region ShowHideItem

        public TrackedMenuItem ShowHideItem()
        {
            return _showHideItem;
        }

        private void SetShowHideItem(TrackedMenuItem value)
        {
            _showHideItem = value;
        }

        #endregion


        #region QuitItem

        public TrackedMenuItem QuitItem()
        {
            return _quitItem;
        }

        private void SetQuitItem(TrackedMenuItem value)
        {
            _quitItem = value;
        }
        #endregion



        #region Constructors

        public StatusBarController()
        {
            SetMenu(new MenuItemGroup(AppDelegate.a(), null));
            SetShowHideItem(new TrackedMenuItem(Strings.StatusBarMenuHideWindows));
            SetQuitItem(new TrackedMenuItem(Strings.MenuAppQuit));

            Menu().AddItem(ShowHideItem());
            Menu().AddItem(NSMenuItem.SeparatorItem);
            Menu().AddItem(QuitItem());

            // This must follow the menu setup above, because CreateStatusItem assigns Menu() to
            // the new item.
            SetTrayIconEnabled(AppDelegate.H().IconInToolTray);

            Menu().A((Action)UpdateShowHideTitle);

            ShowHideItem().Activated += OnShowHideActivated;
            QuitItem().Activated += OnQuitActivated;
        }

        #endregion



        #region Methods


        public static void Initialize()
        {
            // Disabling the old instance removes its icon from the system status bar before the
            // replacement adds its own.
            if (Instance() != null)
                Instance().SetTrayIconEnabled(false);

            SetInstance(new StatusBarController());
        }

        public static void Refresh()
        {
            if (Instance() == null)
                Initialize();
            else
                Instance().SetTrayIconEnabled(AppDelegate.H().IconInToolTray);
        }

        private void CreateStatusItem()
        {
            NSImage image = NSImage.ImageNamed(StringCache.Be());
            // Without an image no item is created and StatusItem stays null, so a later
            // SetTrayIconEnabled(true) tries again.
            if (image == null) return;
            image.Size = new CoreGraphics.CGSize(18, 18);

            SetStatusItem(NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square));
            StatusItem().Image = image;
            StatusItem().Menu = Menu();
            StatusItem().HighlightMode = true;
        }

        private void OnQuitActivated(object sender, EventArgs e)
        {
            AppDelegate.PrepareForExit();
        }

        private void UpdateShowHideTitle()
        {
            // While the dock icon is shown the entry reads Show; otherwise it reads Hide Windows.
            Instance().ShowHideItem().Title = AppDelegate.IsDockIconShown() ? Strings.StatusBarMenuShow : Strings.StatusBarMenuHideWindows;
        }

        private void OnShowHideActivated(object sender, EventArgs e)
        {
            // With the dock icon hidden, this orders out the window of every controller from
            // AppDelegate.F() and then makes the dock icon visible; otherwise it calls
            // ShowAllWindows.
            if (!AppDelegate.IsDockIconShown())
            {
                foreach (var controller in AppDelegate.F())
                    controller.Window.OrderOut(AppDelegate.A());
                AppDelegate.SetDockIconVisible(true);
            }
            else
                AppDelegate.ShowAllWindows();
        }


        #endregion



        #region Fields

        private static StatusBarController _instance;

        private bool _trayIconEnabled;
        private NSStatusItem _statusItem;

        private MenuItemGroup _menu;
        private TrackedMenuItem _showHideItem;
        private TrackedMenuItem _quitItem;

        #endregion
    }
}
