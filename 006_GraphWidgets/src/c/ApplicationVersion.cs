using System;
using System.Security.Cryptography;
using System.Text;
using AppShell;
using CacheEntries;

namespace c
{
    /// <summary>
    /// The application's version and the host it runs on, as the client sends them to the hub
    /// and puts them in reports, and the application's state that belongs to this run of this
    /// version (a window restore left pending by the licence check).
    /// </summary>
    public class ApplicationVersion
    {
        private static readonly ApplicationVersion current = new ApplicationVersion();
        private static readonly HostDetails host = new HostDetails();
        private volatile bool restorePending;

        public static ApplicationVersion Current() => current;

        public static ApplicationVersion A() => current;

        public static HostDetails Host() => host;

        public System.Version GetVersion() => AppVersion.GetCurrent().Version;

        /// <summary>The display version (major.minor.build).</summary>
        public string Version() => AppVersion.GetCurrent().ToDisplayString();

        /// <summary>The version numbers, as the report sender takes them.</summary>
        public VersionNumber a() => new VersionNumber(AppVersion.GetCurrent());

        /// <summary>The folder the client keeps its own settings in.</summary>
        public string Persistence() => DirectoryLocator.d();

        public bool IsRestorePending() => restorePending;

        public void SetRestorePending(bool pending) => restorePending = pending;

        public class VersionNumber
        {
            private readonly AppVersion version;

            public VersionNumber(AppVersion version)
            {
                this.version = version;
            }

            /// <summary>The display version.</summary>
            public string A() => version.ToDisplayString();

            /// <summary>The full version.</summary>
            public string c() => version.ToFullVersionString();

            public override string ToString() => A();
        }

        /// <summary>The operating systems the hub tells clients apart by.</summary>
        public enum HostPlatform
        {
            Windows = 0,
            Mac = 1
        }

        public class HostDetails
        {
            public HostPlatform Platform() => HostPlatform.Mac;

            public string MachineName() => Environment.MachineName;

            /// <summary>A stable identifier of this machine: a hash of its name, as a GUID.</summary>
            public string MachineId()
            {
                using (var md5 = MD5.Create())
                {
                    var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName ?? string.Empty));
                    return new Guid(hash).ToString();
                }
            }
        }
    }
}
