using System;
using System.Linq;

namespace MagHubShared
{
    /// <summary>
    /// The special target names a sidekick lookup understands: instead of being resolved by DNS, such a
    /// name is looked up among the devices found on the local network.
    /// </summary>
    public static class SidekickSpecialNameLookupOptions
    {
        /// <summary>The name that asks for the best responding local device (trace-based selection).</summary>
        public static string BestDeviceName => App.Strings.StringTable.GetString233();

        /// <summary>The name that asks for all local devices.</summary>
        public static string AllDevicesName => App.Strings.StringTable.gz();

        public static string[] SpecialNames => new[] { BestDeviceName, AllDevicesName };

        public static bool IsSidekickTarget(string targetName)
        {
            if (string.IsNullOrWhiteSpace(targetName))
                return false;
            var name = targetName.Trim();
            return SpecialNames.Any(special => !string.IsNullOrEmpty(special) && string.Equals(special, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
