using System;
using AppKit;
using AppShell;

namespace HubServer
{
    /// <summary>
    /// What the alert actions the application performs itself do on this machine: play a sound
    /// file, and show an alert at the status item (its tooltip carries the message, its icon turns
    /// red while an alert that asks for it is failing). Each runs on the main thread.
    /// </summary>
    public static class AlertActionsCallbacks
    {
        public static void PlaySound(string soundFilePath)
        {
            if (string.IsNullOrEmpty(soundFilePath))
                return;
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() => new NSSound(soundFilePath, false).Play());
        }

        public static void ShowTrayNotification(string title, string message, bool showRedIcon)
        {
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                var item = StatusBarController.Instance()?.StatusItem();
                if (item == null)
                    return;
                item.Button.ToolTip = string.IsNullOrEmpty(message) ? title : title + Environment.NewLine + message;
                if (showRedIcon)
                    item.Button.ContentTintColor = NSColor.SystemRed;
            });
        }

        public static void SetTrayIconAlert(bool makeRed)
        {
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                var item = StatusBarController.Instance()?.StatusItem();
                if (item != null)
                    item.Button.ContentTintColor = makeRed ? NSColor.SystemRed : null;
            });
        }
    }
}
