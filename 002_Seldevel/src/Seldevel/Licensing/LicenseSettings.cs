using System.Reflection;

namespace Seldevel.Licensing
{
    /// <summary>
    /// The licence state a record set applies and snapshots (Caching.IRecordSet), and what the licence
    /// manager keeps in its settings file: the key, name and contact entered, the mode chosen, whether the
    /// licence was locked, and the licence server the manager asks.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class LicenseSettings
    {
        /// <summary>The licence server's address (http/https). Empty: no server can be reached.</summary>
        public string ServerUrl { get; set; }

        public string Key { get; set; }

        public string Username { get; set; }

        public string Email { get; set; }

        public string Contact { get; set; }

        /// <summary>The mode the user chose to run in (it is only used when the licence entitles it).</summary>
        public LicenseStatusMode EffectiveMode { get; set; }

        public EntitlementSource Source { get; set; }

        public bool Locked { get; set; }

        public LicenseSettings Clone() => (LicenseSettings)MemberwiseClone();
    }
}
