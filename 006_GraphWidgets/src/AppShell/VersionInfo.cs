using System;
using System.Runtime.InteropServices;
using CacheEntries;
using Seldevel.ExceptionManagement;

namespace AppShell
{
    /// <summary>The version text of the about and debug windows and the system state of reports.</summary>
    public static class VersionInfo
    {
        public static string GetVersionString() => AppVersion.GetCurrent().ToDisplayString();

        /// <summary>The full version and the system it runs on, one per line.</summary>
        public static string J()
        {
            return AppVersion.GetCurrent().ToFullVersionString() + Environment.NewLine
                + RuntimeInformation.OSDescription + Environment.NewLine
                + RuntimeInformation.FrameworkDescription + " " + RuntimeInformation.ProcessArchitecture;
        }

        /// <summary>The state of this machine and process, with the application's version.</summary>
        public static SystemStateSnapshot C()
        {
            return SystemStateSnapshot.Take()
                .Add(nameof(AppVersion), AppVersion.GetCurrent().ToFullVersionString())
                .Add(nameof(RuntimeInformation.OSDescription), RuntimeInformation.OSDescription);
        }
    }
}
