/*
 * User-facing message texts about remote trace capacity, licensing and errors, with \r used as the
 * line break inside messages.
 */
namespace MagHubShared
{
    public static class ClientDisplayStringHelpers
    {
        public const string RunningFreeAtCapacity = "Want more remote traces? Click 'Manage Account' to upgrade your remote trace capacity.";

        public static string ExceptionOccurred(string errorMessage)
        {
            return "An error occurred creating new trace. \r " + errorMessage;
        }

        public static string SessionLimitReached(int limit)
        {
            // The word is made plural only when limit > 1, so a limit of 0 or 1 both read "trace."
            return string.Format("Looks like you're already running {0} CloudConnect ", limit) + (limit > 1 ? "traces. " : "trace. ") + "\r\rYou can manage remote traces or upgrade your CloudConnect plan from your account dashboard.";
        }

        public static string ApproachingLimit(int running, int limit)
        {
            return string.Format("You’re running {0} of {1} remote traces. Click 'Manage Account' to manage your traces or upgrade your capacity.", running, limit);
        }

        public static string RunningAtCapacity(int limit)
        {
            return string.Format("Looks like you're running all {0} of your CloudConnect ", limit) + (limit > 1 ? "traces. " : "trace. ") + "You can manage your traces or upgrade by clicking 'Manage Account'";
        }

        public static string AgentStartTraceError(string message)
        {
            return "An error occurred on the Agent while starting the trace: \r\r " + message;
        }

        /// <summary>
        /// This is a settable static field rather than a const like RunningFreeAtCapacity, so it
        /// can be reassigned at run time.
        /// </summary>
        public static string LicenseNotEntitled = "It doesn't look like this license key is entitled for CloudConnect traces. \r\rYou can enter a difference license key or manage your CloudConnect plan from your account dashboard.";
    }
}
