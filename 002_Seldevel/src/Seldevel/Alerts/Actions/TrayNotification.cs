/*
 * Signals alerts through the client's system tray: when an alert enters the action state it can
 * turn the tray icon red and show a popup rendered from a template, and when it returns to no
 * alert it restores the icon. The host supplies the two delegates that do the tray work. A private
 * flag records a red icon so that stopping can restore it.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using App.Strings;
using Events2;
using Newtonsoft.Json.Linq;
using Seldevel.Common;
using Seldevel.Settings;
using MetaUI;

namespace Seldevel.Alerts.Actions
{
    [Obfuscation(ApplyToMembers = true)]
    public class TrayNotification : AlertAction
    {
        public override string TypeID
        {
            get { return StringTable.pO(); }
        }

        public override string TypeName
        {
            get { return StringTable.po(); }
        }

        public override bool ClientSide
        {
            get { return true; }
        }

        public delegate void PerformTrayNotificationDelegate(string title, string message, bool showRedIcon);

        [Setting("true", ProductOS.NotSpecified, true)]
        public bool ChangeIconRed { get; set; }

        [Setting("true", ProductOS.NotSpecified, true)]
        public bool ShouldPopupMessage { get; set; }

        [Setting("Alert on {{Host.PreferredName}}", ProductOS.NotSpecified, true)]
        public string PopupMessageTemplate { get; set; }

        public delegate void PerformTrayIconChangeDelegate(bool makeRed);

        /// <summary>
        /// The host must assign both delegates before any action, test or stop that reaches them
        /// runs.
        /// </summary>
        [MetaSettingIgnore]
        public PerformTrayNotificationDelegate PerformTrayNotification { get; set; }
        [MetaSettingIgnore]
        public PerformTrayIconChangeDelegate PerformTrayIconChange { get; set; }

        public TrayNotification()
        {
            // PerformActionAsync still ignores calls where didChange is false.
            StateTrigger = ConditionStateTrigger.AlwaysNotifyAction;
        }

        public override async Task PerformActionAsync(AlertState state, bool didChange, Seldevel.Model.ITraceEventArgs traceEventArgs)
        {
            // Only transitions act, so repeated calls in the same state give one icon change and
            // one popup per entry into Action.
            if (state == AlertState.Action && didChange)
            {
                if (ChangeIconRed)
                {
                    // Set before the icon change so PerformStopAsync knows a red icon needs
                    // undoing.
                    _hasRegisteredRedIcon = true;
                    PerformTrayIconChange(true);
                }

                if (ShouldPopupMessage)
                {
                    var messageText = await CreateAlertMessageAsync();
                    var titleText = StringTable.RL() + Alert.Name;
                    // ChangeIconRed is passed so the popup's icon matches the tray icon setting.
                    SendTrayNotification(titleText, messageText, ChangeIconRed);
                }
            }
            else if (state == AlertState.None && didChange)
            {
                // If ChangeIconRed was turned off while the icon was red, the flag stays set and
                // PerformStopAsync resets the icon instead.
                if (ChangeIconRed)
                {
                    _hasRegisteredRedIcon = false;
                    PerformTrayIconChange(false);
                }
            }
        }

        private void SendTrayNotification(string title, string message, bool showRedIcon)
        {
            PerformTrayNotification(title, message, showRedIcon);
        }

        private async Task<string> CreateAlertMessageAsync()
        {
            return await RenderTemplateAsync(PopupMessageTemplate, null, null, false);
        }

        private bool _hasRegisteredRedIcon;

        public override async Task<string> PerformTestAlertAsync()
        {
            var result = new JObject();
            var title = StringTable.Rl();
            var message = StringTable.RM();

            // The rendered template wins; with popups off but the red icon on, the icon-only text
            // is used; with both off, the default text stays.
            if (ShouldPopupMessage)
                message = await CreateAlertMessageAsync();
            else if (ChangeIconRed)
                message = StringTable.Rm();

            // A test always sends one notification, even with both options off, and never sets the
            // red-icon flag.
            SendTrayNotification(title, message, ChangeIconRed);
            result[StringTable.lJ()] = StringTable.RN();
            return result.ToString();
        }

        protected override Task PerformStopAsync()
        {
            // Resets only an icon this instance turned red and has not yet restored.
            if (_hasRegisteredRedIcon)
            {
                PerformTrayIconChange(false);
            }
            return Task.CompletedTask;
        }

        public override Task StubPerformActionAsync(AlertState state, bool didChange, Seldevel.Model.ITraceEventArgs traceEventArgs)
        {
            // Records a result description without calling either delegate, so the tray is
            // untouched.
            LastPerformResultDescription = StringTable.pP();
            return Task.CompletedTask;
        }
    }
}
