/*
 * Validates license keys, applies licenses, returns the current license and stored effective mode,
 * and exposes LicenseApplied and RemoteLicenseApplied events. Its apply, overuse and refresh calls
 * take a license ID string. ILicense offers parameterless counterparts that act on one license
 * object.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Caching;
using Seldevel.Licensing;

namespace Seldevel.Licensing
{
    [Obfuscation(ApplyToMembers = true)]
    public partial interface ILicenseService
    { 
        event LicenseChangedHandler LicenseApplied;
        event LicenseChangedHandler RemoteLicenseApplied;

        /// <summary>
        /// Returns a Boolean verdict and must also assign both out parameters, so a caller gets the
        /// parsed key and an error text from one call.
        /// </summary>
        Boolean CanApplyLicenseKey(string licenseKey, out KeyApplyResult parsedKey, out String error);

        ILicense ValidateLicense();

        /// <param name="licenseKey"></param>
        /// <param name="username"></param>
        /// <param name="email"></param>
        Task<ILicense> ValidateLicenseKeyAsync(string licenseKey, string username, string email, string overuseOverride = null);

        Task<ILicense> HandlePowerUpUrlAsync(Uri uri);

        void ApplyLicense(string licenseID, LicenseStatusMode effectiveMode);

        void ContinueOveruse(string licenseID);

        void RefreshFromServer(string licenseID);

        ILicense ChangeEffectiveMode(LicenseStatusMode mode);

        void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode);

        ILicense GetCurrent();

        String[] GetDebugInfo(Boolean incBundleValues, Boolean includeKey);

        LicenseStatusMode GetStoredEffectiveMode();
    }
}
