using System;

namespace Seldevel.Alerts
{
    /// <summary>
    /// An alert log entry with the name of its target host, as the alert log window shows it.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class AlertLogEntryModel
    {
        public AlertLogEntryModel(IAlertLogEntry entry, string hostName)
        {
            Entry = entry;
            HostName = hostName;
        }

        public IAlertLogEntry Entry { get; }

        public string HostName { get; }

        public DateTime Timestamp => Entry.Timestamp;

        public string Description => Entry.ActionDesc;

        public ConditionTriggeredState ConditionState => Entry.ConditionState;
    }
}
