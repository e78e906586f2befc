using System.Reflection;

namespace Seldevel.Licensing
{
    /// <summary>
    /// The licence state a record set applies and snapshots (Caching.IRecordSet).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class LicenseSettings
    {
    }
}
