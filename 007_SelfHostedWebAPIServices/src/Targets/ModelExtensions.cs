using System.Collections.Generic;
using System.Linq;
using Seldevel.Licensing;
using Seldevel.Model;

namespace Targets
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class ModelExtensions
    {
        /// <summary>The buckets' points, oldest first.</summary>
        public static IEnumerable<IDataPointBucket> A(this IDataPointBuckets buckets)
        {
            return buckets?.Points ?? Enumerable.Empty<IDataPointBucket>();
        }

        /// <summary>The licence mode exports are written under.</summary>
        public static LicenseStatusMode D(this ILicense license)
        {
            return license.LicenseStatus();
        }
    }
}
