using Seldevel.Licensing;

namespace TraceWindows
{
    /// <summary>What an edition of the licence allows in the windows.</summary>
    public static class LicenseUtility
    {
        /// <summary>True for an edition limited to the recent history (the free edition, or none known).</summary>
        public static bool IsRestricted(LicenseStatusMode edition) =>
            edition == LicenseStatusMode.Free || edition == LicenseStatusMode.Unknown;
    }
}
