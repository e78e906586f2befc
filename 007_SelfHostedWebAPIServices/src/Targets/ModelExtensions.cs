using System.Collections.Generic;
using System.Linq;
using Seldevel.Licensing;
using Seldevel.Model;

namespace Targets
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class ModelExtensions
    {
        /// <summary>The licence mode exports are written under.</summary>
        public static LicenseStatusMode D(this ILicense license)
        {
            return license.LicenseStatus();
        }
    }
}
