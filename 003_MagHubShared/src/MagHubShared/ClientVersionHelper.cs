/*
 * Parses dotted version strings into four integer parts and compares them to decide whether a
 * client needs an update. ParseFullVersion splits on dots, and Parse fills missing parts with 0,
 * so "1.2" reads as 1.2.0.0. IsNewerThan compares the parts in order, and NeedsUpdate uses it to
 * test the target version against the current one.
 */
using System;

namespace MagHubShared
{
    public class ClientVersionModel
    {
        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int Revision { get; private set; }

        public int Build { get; private set; }

        public ClientVersionModel() { }

        public ClientVersionModel(int major, int minor, int revision, int build)
        {
            this.Major = major;
            this.Minor = minor;
            this.Revision = revision;
            this.Build = build;
        }

        /// <summary>
        /// Parts after the fourth are ignored; a non-numeric part makes Convert.ToInt32 throw
        /// FormatException.
        /// </summary>
        public static ClientVersionModel Parse(string[] parts)
        {
            return new ClientVersionModel
            {
                Major = parts.Length >= 1 ? Convert.ToInt32(parts[0]) : 0,
                Minor = parts.Length >= 2 ? Convert.ToInt32(parts[1]) : 0,
                Revision = parts.Length >= 3 ? Convert.ToInt32(parts[2]) : 0,
                Build = parts.Length >= 4 ? Convert.ToInt32(parts[3]) : 0
            };
        }

        public override string ToString()
        {
            return $"{this.Major}.{this.Minor}.{this.Revision}.{this.Build}";
        }

        public bool IsNewerThan(string targetVersionString)
        {
            var target = ClientVersionHelper.ParseFullVersion(targetVersionString);
            return this.IsNewerThan(target);
        }

        public bool IsNewerThan(ClientVersionModel target)
        {
            if (this.Major > target.Major)
                return true;
            if (this.Major < target.Major)
                return false;
            if (this.Minor > target.Minor)
                return true;
            if (this.Minor < target.Minor)
                return false;
            if (this.Revision > target.Revision)
                return true;
            if (this.Revision < target.Revision)
                return false;
            if (this.Build > target.Build)
                return true;
            if (this.Build < target.Build) // not necessary, but is clear
                return false;

            return false;
        }
    }

    public static class ClientVersionHelper
    {
        public static ClientVersionModel ParseFullVersion(string version)
        {
            var parts = version.Split('.');
            return ClientVersionModel.Parse(parts);
        }

        public static bool NeedsUpdate(string currentString, string targetString, out ClientVersionModel target)
        {
            if (string.IsNullOrEmpty(targetString))
            {
                target = null;
                return false;
            }

            target = ClientVersionHelper.ParseFullVersion(targetString);
            if (string.IsNullOrEmpty(currentString))
                return true;

            var current = ClientVersionHelper.ParseFullVersion(currentString);
            return target.IsNewerThan(current);
        }
    }
}
