using System;

namespace Seldevel.Alerts
{
    /// <summary>
    /// One line of the alert log: which alert, action and condition, on which session and host, when,
    /// in which condition state, and what the action did.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.NoPathToOutput)]
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class AlertLogEntry : IAlertLogEntry
    {
        public int ID { get; set; }

        public int AlertID { get; set; }

        public int AlertActionID { get; set; }

        public string AlertActionType { get; set; }

        public int AlertConditionID { get; set; }

        public string SessionID { get; set; }

        public int HostID { get; set; }

        public DateTime Timestamp { get; set; }

        public ConditionTriggeredState ConditionState { get; set; }

        public string ActionDesc { get; set; }

        public static ConditionTriggeredState ToTriggeredState(bool failing, bool changed)
        {
            if (failing)
                return changed ? ConditionTriggeredState.FailChanged : ConditionTriggeredState.FailUnchanged;
            return changed ? ConditionTriggeredState.PassChanged : ConditionTriggeredState.PassUnchanged;
        }
    }
}
