using System.Reflection;
using Seldevel.Utils;

namespace Seldevel.Alerts
{
    /// <summary>
    /// When an alert action is performed, given the state its condition is in and whether that
    /// state just changed. Stored as its <see cref="Enumeration.Value"/>.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class ConditionStateTrigger : Enumeration
    {
        /// <summary>Once, when the condition starts failing.</summary>
        public static readonly ConditionStateTrigger OnStartFailing = new ConditionStateTrigger(0, "OnStartFailing", true, false, true);

        /// <summary>On every evaluation while the condition fails.</summary>
        public static readonly ConditionStateTrigger WhileFailing = new ConditionStateTrigger(1, "WhileFailing", true, false, false);

        /// <summary>Once, when the condition stops failing.</summary>
        public static readonly ConditionStateTrigger OnStartPassing = new ConditionStateTrigger(2, "OnStartPassing", false, true, true);

        /// <summary>On each change either way; the action tells the states apart itself.</summary>
        public static readonly ConditionStateTrigger AlwaysNotifyAction = new ConditionStateTrigger(3, "AlwaysNotifyAction", true, true, true);

        private readonly bool onFailing;
        private readonly bool onPassing;
        private readonly bool onlyOnChange;

        public ConditionStateTrigger()
        {
        }

        private ConditionStateTrigger(int value, string name, bool onFailing, bool onPassing, bool onlyOnChange)
            : base(value, name)
        {
            this.onFailing = onFailing;
            this.onPassing = onPassing;
            this.onlyOnChange = onlyOnChange;
        }

        public static ConditionStateTrigger[] All => new[] { OnStartFailing, WhileFailing, OnStartPassing, AlwaysNotifyAction };

        /// <summary>Read back by the settings layer (by reflection) from a stored value.</summary>
        public static ConditionStateTrigger FromValue(int value)
        {
            return FromValueOrFirst<ConditionStateTrigger>(value);
        }

        /// <summary>True when an action with this trigger is to be performed.</summary>
        public bool ShouldFire(bool failing, bool changed)
        {
            if (onlyOnChange && !changed)
                return false;
            return failing ? onFailing : onPassing;
        }
    }
}
