using System;
using System.Reflection;

namespace CacheEntries
{
    /// <summary>
    /// The version of the running program, read from the entry assembly: the display form
    /// (major.minor.build) and the full form (all four parts).
    /// </summary>
    public class AppVersion
    {
        private static readonly Lazy<AppVersion> current = new Lazy<AppVersion>(() =>
            new AppVersion((Assembly.GetEntryAssembly() ?? typeof(AppVersion).Assembly).GetName().Version ?? new Version(0, 0, 0, 0)));

        public AppVersion(Version version)
        {
            Version = version ?? new Version(0, 0, 0, 0);
        }

        public Version Version { get; }

        public static AppVersion GetCurrent() => current.Value;

        public static AppVersion Current() => current.Value;

        public static AppVersion A() => current.Value;

        public static AppVersion a() => current.Value;

        /// <summary>major.minor.build</summary>
        public string ToDisplayString() => Version.ToString(Math.Min(3, FieldCount));

        /// <summary>major.minor.build.revision</summary>
        public string ToFullVersionString() => Version.ToString(FieldCount);

        public string C() => ToDisplayString();

        public string c() => ToFullVersionString();

        public override string ToString() => ToDisplayString();

        private int FieldCount => Version.Revision >= 0 ? 4 : Version.Build >= 0 ? 3 : 2;
    }
}
