using System;
using System.IO;
using System.Reflection;

namespace E
{
    /// <summary>
    /// The build-age gate of the web server: a build stops serving 180 days after it was built
    /// (ServerController.RunWebServer). The build time is the write time of the application's
    /// assembly.
    /// </summary>
    public static class HealthUtil
    {
        /// <summary>
        /// Whether a stop lies ahead of this build, i.e. the build-age check applies: true whenever
        /// the build time of the assembly can be read (always for an installed application); only a
        /// build with no assembly file (loaded from memory) has no build time to count from.
        /// </summary>
        public static bool IsStopAhead() => BuildTime().HasValue;

        /// <summary>The build time of the executing assembly (its file's last write time), or null when it has no file.</summary>
        public static DateTime? BuildTime()
        {
            string location = Assembly.GetExecutingAssembly().Location;
            if (string.IsNullOrEmpty(location) || !File.Exists(location))
                return null;
            return new FileInfo(location).LastWriteTime;
        }
    }
}
