using System;
using System.Collections.Generic;
using System.Reflection;

namespace IxdaRex.Mac
{
    /// <summary>
    /// The Mac application's own preferences, kept in the SettingsFile: target history, default
    /// trace interval, window and menu-bar behaviour, support-ticket contact details and the
    /// new-version notice.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class PlatformSettings : SerializableSettings
    {
        private List<string> targetHistoryList = new List<string>();

        public List<string> TargetHistoryList { get => targetHistoryList; set => targetHistoryList = value ?? new List<string>(); }

        public TimeSpan DefaultTraceInterval { get; set; } = TimeSpan.FromSeconds(2.5);

        public bool MinimizeWhenWindowClosed { get; set; }

        public bool IconInToolTray { get; set; } = true;

        public string SupportTicketName { get; set; } = string.Empty;

        public string SupportTicketEmail { get; set; } = string.Empty;

        public bool SupportTicketSendImage { get; set; } = true;

        public NotifyVersionMethod NotifyVersionMethod { get; set; } = NotifyVersionMethod.Normal;

        public DateTime DelayVersionNotificationTill { get; set; }

        /// <summary>The welcome window at start: a positive value is its countdown in seconds, -2 always shows it, 0 only in Free mode.</summary>
        public int ShowWelcomeScreen { get; set; }

        /// <summary>The maintenance reminder stays hidden until this time.</summary>
        public DateTime HideMaintReminderTill { get; set; }

        /// <summary>
        /// Where support tickets and exception reports are sent (an http/https address). Empty: nothing is
        /// sent, reports are only written to the log.
        /// </summary>
        public string SupportReportUrl { get; set; } = string.Empty;

        /// <summary>Where the new-version check asks for the latest version (http/https). Empty: no check.</summary>
        public string UpdateCheckUrl { get; set; } = string.Empty;
    }
}
