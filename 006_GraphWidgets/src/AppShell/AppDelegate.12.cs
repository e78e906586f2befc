using AppKit;
using TraceWindows;

namespace AppShell
{
    public partial class AppDelegate
    {
        /// <summary>
        /// The window alerts of the application are shown on: the main window, else the key window, else the
        /// first trace window's; null shows them as modal alerts.
        /// </summary>
        public static NSWindow GetMainWindow()
        {
            var application = NSApplication.SharedApplication;
            return application?.MainWindow ?? application?.KeyWindow ?? FindPingWindow()?.Window;
        }

        /// <summary>Whether the helper service still has to be installed (its launchd plist is missing).</summary>
        public static bool NeedsHelperInstall() => !DaemonInstaller.IsPlistInstalled;
    }
}
