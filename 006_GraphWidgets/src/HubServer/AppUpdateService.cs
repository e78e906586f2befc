namespace HubServer
{
    /// <summary>
    /// Ends or restarts the running application after an update or a licence change: a restart
    /// saves the window layout, closes the windows and starts the bundle again before quitting.
    /// </summary>
    public static class AppUpdateService
    {
        /// <summary>Relaunches the application (a new licence status or an installed update).</summary>
        public static void Restart() => AppShell.AppDelegate.RelaunchApplication();

        /// <summary>Relaunches the application with the update that replaced its bundle.</summary>
        public static void RestartApplication() => AppShell.AppDelegate.RelaunchApplication();

        /// <summary>Quits: the beta build has expired and the user closed the new-version notice.</summary>
        public static void a() => AppShell.AppDelegate.QuitApplication();
    }
}
