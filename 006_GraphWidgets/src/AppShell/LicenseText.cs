using Seldevel.Licensing;

namespace AppShell
{
    /// <summary>
    /// Values of a licence's server answer shown in the licence messages: how many activations the key
    /// allows and how many it has used (the too-many-activations refusals).
    /// </summary>
    public static class LicenseText
    {
        private const string AllowedActivations = nameof(AllowedActivations);
        private const string UsedActivations = nameof(UsedActivations);

        /// <summary>The number of activations the key allows, as the server gave it (blank when not given).</summary>
        public static string GetAllowedCount(ILicense license) => license?.ServerValue(AllowedActivations) ?? string.Empty;

        /// <summary>The number of activations used, as the server gave it (blank when not given).</summary>
        public static string GetUsedCount(ILicense license) => license?.ServerValue(UsedActivations) ?? string.Empty;
    }
}
