using AppKit;
using Foundation;

namespace TraceWindows
{
    /// <summary>
    /// Keeps the computer from idle sleep while a window traces (a user-initiated activity of the
    /// process); <see cref="Stop"/> ends it.
    /// </summary>
    public class SleepBlocker
    {
        private NSObject activity;

        public bool IsActive => activity != null;

        public void Start(NSWindow window)
        {
            if (activity != null)
                return;
            activity = NSProcessInfo.ProcessInfo.BeginActivity(NSActivityOptions.UserInitiated | NSActivityOptions.IdleSystemSleepDisabled, window?.Title ?? string.Empty);
        }

        public void Stop()
        {
            if (activity == null)
                return;
            NSProcessInfo.ProcessInfo.EndActivity(activity);
            activity = null;
        }
    }
}
