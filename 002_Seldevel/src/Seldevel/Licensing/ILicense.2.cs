using System;
using Seldevel.ExceptionManagement;

namespace Seldevel.Licensing
{
    /// <summary>
    /// The rest of the licence contract as the application reads it. One licence has a status (what it is:
    /// Unlicensed, Trial, Licensed, Expired...) and an effective mode (what the program runs as: Free,
    /// Standard, Professional, Sidekick). The obfuscated names stand for the readable ones beside them.
    /// </summary>
    public partial interface ILicense
    {
        /// <summary>The mode the program runs in under this licence.</summary>
        LicenseStatusMode EffectiveMode { get; }

        /// <summary>The edition the licence is for (the mode it entitles).</summary>
        LicenseStatusMode Edition { get; }

        /// <summary>The licence status.</summary>
        LicenseStatusMode Status { get; }

        SubscriptionStatus SubscriptionStatus { get; }

        DateTime ActiveMaintenanceTo { get; }

        DateTime? CardExpiryDelPending { get; }

        bool HasMaintenanceReminder { get; }

        bool CloudConnectEnterpriseSubscription { get; }

        /// <summary>The status text the licence server sent, if any.</summary>
        string StatusMessage { get; }

        LicenseStatusMode GetStatus();

        LicenseStatusMode LicenseStatus();

        LicenseStatusMode GetStatusMode();

        LicenseStatusMode StatusMode();

        LicenseStatusMode GetMode();

        LicenseStatusMode GetEdition();

        /// <summary>The mode a validated key carries, applied with <see cref="Apply"/>.</summary>
        LicenseStatusMode GetLicenseData();

        bool IsStatusApplied();

        bool IsValid();

        bool IsActive();

        bool IsActivated();

        bool CanRun();

        bool CanTrace();

        bool IsPromptSuppressed();

        InvalidReason GetInvalidReason();

        string GetMessage();

        /// <summary>The refusal or failure the licence server answered with, if any.</summary>
        ExceptionBundle GetError();

        string GetKey();

        string GetLicenseKey();

        string Username();

        EntitlementSource B();

        /// <summary>True when a key is stored.</summary>
        bool C();

        LicenseStatusMode D();

        LicenseStatusMode c();

        LicenseStatusMode d();

        ExceptionBundle f();

        string k();

        string o();

        InvalidReason p();

        string r();

        string S();
    }
}
