namespace Seldevel.Alerts
{
    public abstract partial class AlertCondition
    {
        /// <summary>
        /// The name a condition holds the collector's session data under while it evaluates a
        /// sample (shown when a lock is held too long): the condition's type.
        /// </summary>
        protected string TimeoutExecuteText => TypeID;
    }
}
