/*
 * Supplies the current time through a process-wide static function that tests can replace with Set
 * and restore with Reset. Both properties use the override when one is set and DateTime.UtcNow
 * otherwise. Now converts the value with ToLocalTime, which leaves a Local-kind override value
 * unchanged.
 */
using System;

namespace Utils
{
    /// <summary>
    /// Clock to be replaced by the unit tests.
    /// </summary>
    public static class Clock
    {
        /// <summary>
        /// The UTC now.
        /// </summary>
        private static Func<DateTime> _utcNow = () => DateTime.UtcNow;

        /// <summary>
        /// The override.
        /// </summary>
        private static Func<DateTime> _override = null;

        /// <summary>
        /// Gets the now.
        /// </summary>
        /// <value>
        /// The now.
        /// </value>
        public static DateTime UtcNow => (_override ?? _utcNow)();

        /// <summary>
        /// Gets the now.
        /// </summary>
        /// <value>
        /// The now.
        /// </value>
        public static DateTime Now => (_override ?? _utcNow)().ToLocalTime();

        /// <summary>
        /// Set the clock to a static conditional.
        /// </summary>
        /// <param name="func">The function.</param>
        public static void Set(Func<DateTime> func)
        {
            // Set(null) has the same effect as Reset. The override is shared by all threads.
            _override = func;
        }

        /// <summary>
        /// Reset back to wherever things are running.
        /// </summary>
        public static void Reset()
        {
            _override = null;
        }
    }
}
