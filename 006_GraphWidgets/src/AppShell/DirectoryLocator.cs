using System;
using System.IO;
using App.StringTables;
using Foundation;
using IxdaRex.Mac;
using NLog;
using NLog.Config;
using NLog.Targets;
using Seldevel.Settings;
using TraceWindows;

namespace AppShell
{
    /// <summary>
    /// Where the application keeps its files. There are two places: the user's (the settings
    /// folder the settings storage uses) and the helper service's (Application Support in the
    /// local domain, where the daemon runs as root). A process in service mode uses the
    /// service's; a data path given on the command line replaces the application's own folder.
    /// </summary>
    public static class DirectoryLocator
    {
        private static readonly Lazy<LogFactory> logFactory = new Lazy<LogFactory>(CreateLogFactory);

        /// <summary>The data folder: the helper service's when <paramref name="service"/>, else the user's.</summary>
        public static string A(bool service)
        {
            return service ? ServiceFolder : SettingStorage.DefaultFolder;
        }

        /// <summary>The folder the log files of the user's or the service's process are written to.</summary>
        public static string B(bool service) => A(service);

        /// <summary>The folder of this process's log files.</summary>
        public static string E() => B(IsServiceProcess);

        /// <summary>
        /// The application's own folder (settings file, lock file): the data path of the command
        /// line, else the service's folder in service mode, else the user's.
        /// </summary>
        public static string d()
        {
            string custom = CommandLineOptions.Instance.AppDataPath;
            return string.IsNullOrEmpty(custom) ? A(IsServiceProcess) : custom;
        }

        /// <summary>Makes sure this process's folders exist (run once the launch has started).</summary>
        public static void D()
        {
            Directory.CreateDirectory(d());
            Directory.CreateDirectory(E());
        }

        /// <summary>The helper service's folder, created when asked.</summary>
        public static string GetSupportDirectory(bool create)
        {
            string folder = A(true);
            if (create)
                Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Where the service's files were kept before the service had its own folder: the user's.</summary>
        public static string GetOldSupportDirectory(bool create)
        {
            string folder = A(false);
            if (create)
                Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The folder the server keeps its settings and databases in.</summary>
        public static string GetAppSettingsFolder() => d();

        /// <summary>The folder files made for the user go to (alert logs, saved traces).</summary>
        public static string GetUserDataFolder() => d();

        /// <summary>The user's own folder (the last saved workspace).</summary>
        public static string AppLocalDataDirectory => A(false);

        /// <summary>The log factory of the application: one file in this process's log folder.</summary>
        public static LogFactory LogFactory => logFactory.Value;

        public static LogFactory a() => LogFactory;

        public static LogFactory GetLogManager() => LogFactory;

        private static bool IsServiceProcess => CommandLineOptions.Instance.ServiceMode;

        private static string ServiceFolder
        {
            get
            {
                string root = NSSearchPath.GetDirectories(NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.Local, true)[0];
                return Path.Combine(root, StringCache.Fc());
            }
        }

        private static LogFactory CreateLogFactory()
        {
            var factory = new LogFactory();
            var config = new LoggingConfiguration(factory);
            string fileName = ExceptionReporter.LogFileName;
            if (!string.IsNullOrEmpty(fileName))
            {
                var file = new FileTarget("file")
                {
                    FileName = Path.Combine(E(), fileName),
                    ArchiveAboveSize = 10 * 1024 * 1024,
                    MaxArchiveFiles = 2
                };
                config.AddRule(LogLevel.Info, LogLevel.Fatal, file);
            }
            factory.Configuration = config;
            return factory;
        }
    }
}
