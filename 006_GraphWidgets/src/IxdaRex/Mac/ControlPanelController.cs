using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.ViewModel;
using TraceWindows;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The control panel in a trace or summary window's titlebar: the target field (with its history), the trace
    /// menu (new window, restart, stop), the session menu (save / don't save / stop and close / discard), the share
    /// menu, the configuration menu, the interval menu, the alerts toggle and the latency legend. The window
    /// controller subscribes to its events; the panel only keeps the controls' state.
    /// </summary>
    public class ControlPanelController : NSViewController
    {
        /// <summary>The intervals offered in the interval menu.</summary>
        public static readonly TimeSpan[] Intervals =
        {
            TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(2.5), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(15),
            TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10),
        };

        private readonly GridType gridType;
        private readonly DisplaySettings displaySettings;
        private readonly GraphTabViewModel configuration;
        private readonly TargetBox targetBox;
        private readonly MenuButton menuButton = new MenuButton();
        private readonly SessionButton sessionButton = new SessionButton();
        private readonly ShareButton shareButton = new ShareButton();
        private readonly ConfigurationMenu configurationMenu;
        private readonly NSPopUpButton intervalMenu = new NSPopUpButton();
        private readonly AlertsToggle alertsToggle = new AlertsToggle();
        private readonly Legend legend;
        private TimeSpan selectedInterval = TimeSpan.FromSeconds(2.5);
        private TimeSpan customInterval;

        private Action<string> targetChanged;
        private Action ready;
        private Action latencySettingsChanged;
        private Action intervalChanged;
        private Action<HostSelection> hostSelected;
        private Action<TimeSpan> intervalSelected;

        public ControlPanelController(GridType gridType, DisplaySettings displaySettings, GraphTabViewModel configuration)
        {
            this.gridType = gridType;
            this.displaySettings = displaySettings;
            this.configuration = configuration;
            targetBox = new TargetBox(this);
            configurationMenu = new ConfigurationMenu(id => hostSelected?.Invoke(new HostSelection(id)));
            legend = new Legend(displaySettings);
            intervalMenu.Activated += (s, e) => OnIntervalPicked();
            FillIntervals();
        }

        public GridType GetGridType() => gridType;

        public override void LoadView()
        {
            var view = new NSView(new CGRect(0, 0, 800, 36));
            view.AddSubview(targetBox.Field);
            view.AddSubview(menuButton.View);
            view.AddSubview(sessionButton.View);
            view.AddSubview(shareButton.View);
            view.AddSubview(configurationMenu.View);
            view.AddSubview(intervalMenu);
            view.AddSubview(alertsToggle.View);
            view.AddSubview(legend.View);
            View = view;
        }

        #region events

        public void AddTargetChanged(Action<string> handler) => targetChanged += handler;
        public void RemoveTargetChanged(Action<string> handler) => targetChanged -= handler;
        public void AddReady(Action handler) => ready += handler;
        public void RemoveReady(Action handler) => ready -= handler;
        public void AddLatencySettingsChanged(Action handler) => latencySettingsChanged += handler;
        public void RemoveLatencySettingsChanged(Action handler) => latencySettingsChanged -= handler;
        public void AddIntervalChanged(Action handler) => intervalChanged += handler;
        public void RemoveIntervalChanged(Action handler) => intervalChanged -= handler;
        public void AddHostSelected(Action<HostSelection> handler) => hostSelected += handler;
        public void RemoveHostSelected(Action<HostSelection> handler) => hostSelected -= handler;
        public void AddIntervalSelected(Action<TimeSpan> handler) => intervalSelected += handler;
        public void RemoveIntervalSelected(Action<TimeSpan> handler) => intervalSelected -= handler;

        /// <summary>Enter in the target field: the window starts the trace of the typed target.</summary>
        internal void OnEnterPressed() => ready?.Invoke();

        /// <summary>A target chosen from the history list: the window starts its trace.</summary>
        internal void OnHistoryChosen(string target)
        {
            targetBox.SetTarget(target);
            targetChanged?.Invoke(target);
        }

        /// <summary>The latency colour thresholds were changed: the grid and the graphs redraw.</summary>
        public void OnLatencySettingsChanged()
        {
            legend.Refresh();
            latencySettingsChanged?.Invoke();
        }

        #endregion

        #region controls

        public MenuButton GetMenuButton() => menuButton;
        public SessionButton GetSessionButton() => sessionButton;
        public ShareButton GetShareButton() => shareButton;
        public TargetBox GetTargetBox() => targetBox;
        public TargetBox GetTargetField() => targetBox;
        public TargetBox GetTargetInput() => targetBox;
        public AlertsToggle GetAlertsToggle() => alertsToggle;
        public ConfigurationMenu GetConfigurationMenu() => configurationMenu;
        public Legend GetLegend() => legend;

        /// <summary>The target field (summary window name).</summary>
        public TargetBox b() => targetBox;

        /// <summary>The configuration menu (its selected index and titles).</summary>
        public ConfigurationMenu E() => configurationMenu;

        /// <summary>The panel's view (laid out again after the server list changed).</summary>
        public NSView A() => View;

        /// <summary>Puts a target in the target field.</summary>
        public void A(string target) => targetBox.SetTarget(target);

        /// <summary>Clears the target field (after a summary window added the typed target).</summary>
        public void i() => targetBox.SetTarget(string.Empty);

        /// <summary>Refreshes the menus from the current configurations and the panel's state.</summary>
        public void UpdateControls()
        {
            configurationMenu.Reload();
            legend.Refresh();
            shareButton.Menu.GetExportImageItem().Enabled = menuButton.Menu.GetMenuState().IsRunning();
            shareButton.Menu.GetExportTextItem().Enabled = menuButton.Menu.GetMenuState().IsRunning();
            shareButton.Menu.GetEmailItem().Enabled = menuButton.Menu.GetMenuState().IsRunning();
        }

        public void SetTarget(string name, string address)
        {
            targetBox.SetTarget(name);
            targetBox.SetAddress(address);
        }

        public void SetRunning(bool running) => menuButton.Menu.GetMenuState().Set(running);

        public void SetPersistenceMode(SessionPersistenceMode mode) => sessionButton.SetPersistenceMode(mode);

        #endregion

        #region interval

        public TimeSpan GetSelectedInterval() => selectedInterval;

        /// <summary>The selected interval (summary window name); zero when the rows have differing intervals.</summary>
        public TimeSpan g() => selectedInterval;

        /// <summary>Shows an interval without telling the window (zero shows no selection).</summary>
        public void a(TimeSpan interval) => SetInterval(interval);

        public void SelectInterval(TimeSpan interval) => SetInterval(interval);

        public void SetInterval(long milliseconds) => SetInterval(TimeSpan.FromMilliseconds(milliseconds));

        public void SetInterval(TimeSpan interval)
        {
            selectedInterval = interval;
            if (interval != TimeSpan.Zero && !Intervals.Contains(interval))
                customInterval = interval;
            FillIntervals();
        }

        private IEnumerable<TimeSpan> OfferedIntervals()
        {
            var list = Intervals.ToList();
            if (customInterval != TimeSpan.Zero && !list.Contains(customInterval))
            {
                list.Add(customInterval);
                list.Sort();
            }
            return list;
        }

        private void FillIntervals()
        {
            intervalMenu.RemoveAllItems();
            var offered = OfferedIntervals().ToList();
            foreach (var interval in offered)
                intervalMenu.AddItem(FormatInterval(interval));
            int index = offered.IndexOf(selectedInterval);
            if (index >= 0)
                intervalMenu.SelectItem(index);
        }

        private void OnIntervalPicked()
        {
            var offered = OfferedIntervals().ToList();
            var index = (int)intervalMenu.IndexOfSelectedItem;
            if (index < 0 || index >= offered.Count)
                return;
            selectedInterval = offered[index];
            intervalSelected?.Invoke(selectedInterval);
            intervalChanged?.Invoke();
        }

        /// <summary>The user picks an interval from the menu (as a click on its item does).</summary>
        public void PickInterval(TimeSpan interval)
        {
            SetInterval(interval);
            intervalSelected?.Invoke(selectedInterval);
            intervalChanged?.Invoke();
        }

        private static string FormatInterval(TimeSpan interval) => interval.ToString();

        #endregion

        #region parts

        /// <summary>The target field and its history list.</summary>
        public class TargetBox
        {
            private readonly ControlPanelController owner;
            private Action historyRequested;
            private Action<string> historyRemoved;
            private readonly List<string> history = new List<string>();
            private string address = string.Empty;

            public TargetTextBoxTextField Field { get; }

            internal TargetBox(ControlPanelController owner)
            {
                this.owner = owner;
                Field = new TargetTextBoxTextField { Cell = new TargetCell(), Label = new NSTextView() };
                Field.EnterPressed += owner.OnEnterPressed;
                Field.PopupRequest += () => historyRequested?.Invoke();
            }

            public void AddHistoryRequested(Action handler) => historyRequested += handler;
            public void RemoveHistoryRequested(Action handler) => historyRequested -= handler;
            public void AddHistoryRemoved(Action<string> handler) => historyRemoved += handler;
            public void RemoveHistoryRemoved(Action<string> handler) => historyRemoved -= handler;

            public void SetHistory(List<string> list)
            {
                history.Clear();
                if (list != null)
                    history.AddRange(list);
            }

            public IReadOnlyList<string> GetHistory() => history;

            /// <summary>Asks the window for the history list (as a click on the field does).</summary>
            public void RequestHistory() => historyRequested?.Invoke();

            /// <summary>The user chose an entry of the history list.</summary>
            public void ChooseHistory(string target) => owner.OnHistoryChosen(target);

            /// <summary>The user removed an entry from the history list.</summary>
            public void RemoveHistory(string target) => historyRemoved?.Invoke(target);

            public string GetText() => Field.StringValue ?? string.Empty;

            public string A() => GetText();

            public void SetTarget(string target) => Field.StringValue = target ?? string.Empty;

            public void A(string target) => SetTarget(target);

            public void SetAddress(string value) => address = value ?? string.Empty;

            public string GetAddress() => address;

            /// <summary>Types a target and presses Enter (what the user does).</summary>
            public void Enter(string target)
            {
                SetTarget(target);
                owner.OnEnterPressed();
            }
        }

        /// <summary>Whether the trace runs; the menus enable their items by it.</summary>
        public class MenuState
        {
            private bool running;
            private Action changed;

            public void AddChanged(Action handler) => changed += handler;
            public void RemoveChanged(Action handler) => changed -= handler;
            public bool IsRunning() => running;

            public void Set(bool value)
            {
                if (running == value)
                    return;
                running = value;
                changed?.Invoke();
            }
        }

        /// <summary>The trace menu: new window, restart the trace, stop the trace.</summary>
        public class TraceMenu : NSMenu
        {
            private readonly NSMenuItem newWindowItem = new NSMenuItem(App.StringTables.StringCache.EmptyStr());
            private readonly NSMenuItem actionItem = new NSMenuItem(App.StringTables.StringCache.EmptyStr());
            private readonly NSMenuItem refreshItem = new NSMenuItem(App.StringTables.StringCache.EmptyStr());
            private readonly MenuState state = new MenuState();

            public TraceMenu()
            {
                AddItem(newWindowItem);
                AddItem(actionItem);
                AddItem(refreshItem);
            }

            public NSMenuItem GetNewWindowItem() => newWindowItem;
            public NSMenuItem GetActionItem() => actionItem;
            public NSMenuItem GetRefreshItem() => refreshItem;
            public MenuState GetMenuState() => state;
        }

        public class MenuButton
        {
            public TraceMenu Menu { get; } = new TraceMenu();
            public NSButton View { get; } = new NSButton();
        }

        /// <summary>The session menu and its button, whose click toggles whether the session is kept.</summary>
        public class SessionMenu : NSMenu
        {
            private readonly NSMenuItem saveItem = new NSMenuItem(App.StringTables.StringCache.EmptyStr());
            private readonly NSMenuItem dontSaveItem = new NSMenuItem(App.StringTables.StringCache.EmptyStr());
            private readonly NSMenuItem stopAndCloseItem = new NSMenuItem(App.StringTables.StringCache.EmptyStr());
            private readonly NSMenuItem discardItem = new NSMenuItem(App.StringTables.StringCache.EmptyStr());

            public SessionMenu()
            {
                AddItem(saveItem);
                AddItem(dontSaveItem);
                AddItem(stopAndCloseItem);
                AddItem(discardItem);
            }

            public NSMenuItem GetSaveItem() => saveItem;
            public NSMenuItem GetDontSaveItem() => dontSaveItem;
            public NSMenuItem GetStopAndCloseItem() => stopAndCloseItem;
            public NSMenuItem GetDiscardItem() => discardItem;
        }

        public class SessionButtonView : NSButton
        {
            private Action clicked;

            public void AddClickHandler(Action handler) => clicked += handler;
            public void RemoveClickHandler(Action handler) => clicked -= handler;

            /// <summary>A click on the button.</summary>
            public void Click() => clicked?.Invoke();
        }

        public class SessionButton
        {
            public SessionMenu Menu { get; } = new SessionMenu();
            public SessionButtonView View { get; } = new SessionButtonView();
            public SessionPersistenceMode Mode { get; private set; } = SessionPersistenceMode.AdHoc;

            internal void SetPersistenceMode(SessionPersistenceMode mode)
            {
                Mode = mode;
                bool saved = mode == SessionPersistenceMode.PersistLocally;
                View.State = saved ? NSCellStateValue.On : NSCellStateValue.Off;
                Menu.GetSaveItem().State = saved ? NSCellStateValue.On : NSCellStateValue.Off;
                Menu.GetDontSaveItem().State = saved ? NSCellStateValue.Off : NSCellStateValue.On;
            }
        }

        public class ShareMenu : NSMenu
        {
            private readonly NSMenuItem exportImageItem = new NSMenuItem(App.StringTables.StringCache.EmptyStr()) { Enabled = false };
            private readonly NSMenuItem exportTextItem = new NSMenuItem(App.StringTables.StringCache.EmptyStr()) { Enabled = false };
            private readonly NSMenuItem emailItem = new NSMenuItem(App.StringTables.StringCache.EmptyStr()) { Enabled = false };

            public ShareMenu()
            {
                AddItem(exportImageItem);
                AddItem(exportTextItem);
                AddItem(emailItem);
            }

            public NSMenuItem GetExportImageItem() => exportImageItem;
            public NSMenuItem GetExportTextItem() => exportTextItem;
            public NSMenuItem GetEmailItem() => emailItem;
        }

        public class ShareButton
        {
            public ShareMenu Menu { get; } = new ShareMenu();
            public NSButton View { get; } = new NSButton();
        }

        /// <summary>The packet configurations of the ping server; a choice tells the window.</summary>
        public class ConfigurationMenu
        {
            private readonly Action<string> chosen;
            private readonly List<string> ids = new List<string>();

            public NSPopUpButton View { get; } = new NSPopUpButton();

            public string SelectedId { get; private set; }

            internal ConfigurationMenu(Action<string> chosen)
            {
                this.chosen = chosen;
                View.Activated += (s, e) =>
                {
                    var index = (int)View.IndexOfSelectedItem;
                    if (index >= 0 && index < ids.Count)
                        Choose(ids[index]);
                };
            }

            public void Reload()
            {
                var server = AppShell.AppDelegate.GetPingServer();
                var configurations = server?.GetConfigurations() ?? Array.Empty<IBaseConfiguration>();
                ids.Clear();
                View.RemoveAllItems();
                foreach (var configuration in configurations)
                {
                    ids.Add(configuration.ID);
                    View.AddItem(configuration.Name ?? configuration.ID);
                }
                Select(SelectedId);
            }

            /// <summary>Shows the configuration as chosen without telling the window.</summary>
            public void Select(string id)
            {
                SelectedId = id;
                int index = id == null ? -1 : ids.IndexOf(id);
                if (index >= 0)
                    View.SelectItem(index);
            }

            /// <summary>The index of the configuration shown (-1: none).</summary>
            public nint SelectedIndex => SelectedId == null ? -1 : ids.IndexOf(SelectedId);

            /// <summary>The title of the configuration at <paramref name="index"/> (null when there is none).</summary>
            public string A(int index)
            {
                if (index < 0 || index >= ids.Count)
                    return null;
                return View.Items().Select(item => item.Title).ToArray().ElementAtOrDefault(index) ?? ids[index];
            }

            /// <summary>Chooses the configuration titled <paramref name="title"/> (or with that id), if there is one.</summary>
            public void A(string title)
            {
                if (string.IsNullOrEmpty(title))
                    return;
                Reload();
                var titles = View.Items().Select(item => item.Title).ToArray();
                int index = Array.IndexOf(titles, title);
                if (index < 0)
                    index = ids.IndexOf(title);
                if (index >= 0 && index < ids.Count)
                    Choose(ids[index]);
            }

            /// <summary>The user chooses a configuration.</summary>
            public void Choose(string id)
            {
                Select(id);
                chosen?.Invoke(id);
            }
        }

        public class AlertsToggle
        {
            private Action<bool> toggled;

            public NSButton View { get; } = new NSButton();

            public void AddToggled(Action<bool> handler) => toggled += handler;
            public void RemoveToggled(Action<bool> handler) => toggled -= handler;

            public bool IsOn() => View.State == NSCellStateValue.On;

            /// <summary>A click on the toggle shows or hides the alerts panel.</summary>
            public void Toggle()
            {
                View.State = IsOn() ? NSCellStateValue.Off : NSCellStateValue.On;
                toggled?.Invoke(IsOn());
            }
        }

        /// <summary>The latency colour legend, drawn from the display settings.</summary>
        public class Legend
        {
            private readonly DisplaySettings displaySettings;

            public NSView View { get; } = new NSView(new CGRect(0, 0, 160, 20));

            internal Legend(DisplaySettings displaySettings) => this.displaySettings = displaySettings;

            public DisplaySettings GetDisplaySettings() => displaySettings;

            public void Refresh() => View.NeedsDisplay = true;
        }

        #endregion
    }
}
