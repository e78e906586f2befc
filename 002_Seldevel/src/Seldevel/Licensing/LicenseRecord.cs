using System;
using System.Collections.Generic;
using System.Reflection;
using Seldevel.ExceptionManagement;

namespace Seldevel.Licensing
{
    /// <summary>
    /// One licence as the licence manager knows it: its status and the mode it runs in, why it is not valid,
    /// and what the licence server last answered. Only the manager creates records; applying one goes back
    /// through the manager, which keeps the entitlement checks.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class LicenseRecord : ILicense
    {
        private readonly LicenseManager manager;
        private readonly Dictionary<string, string> serverValues;

        internal LicenseRecord(LicenseManager manager, LicenseStatusMode status, LicenseStatusMode edition,
            LicenseStatusMode effectiveMode, InvalidReason reason, string message, ExceptionBundle error,
            string key, string username, string email, string contact, EntitlementSource source, bool applied,
            Dictionary<string, string> serverValues = null)
        {
            this.manager = manager;
            Status = status;
            Edition = edition;
            EffectiveMode = effectiveMode;
            Reason = reason;
            Message = message;
            Error = error;
            Key = key;
            User = username;
            Email = email;
            Contact = contact;
            Source = source;
            Applied = applied;
            this.serverValues = serverValues ?? new Dictionary<string, string>();
        }

        internal InvalidReason Reason { get; }
        internal string Message { get; }
        internal ExceptionBundle Error { get; }
        internal string Key { get; }
        internal string User { get; }
        internal string Email { get; }
        internal string Contact { get; }
        internal EntitlementSource Source { get; }
        internal bool Applied { get; set; }

        internal LicenseRecord With(LicenseStatusMode effectiveMode, bool applied) =>
            new LicenseRecord(manager, Status, Edition, effectiveMode, Reason, Message, Error, Key, User, Email, Contact, Source, applied, serverValues);

        internal LicenseRecord WithFault(InvalidReason reason, ExceptionBundle error) =>
            new LicenseRecord(manager, Status, Edition, EffectiveMode, reason, Message, error, Key, User, Email, Contact, Source, Applied, serverValues);

        public LicenseStatusMode EffectiveMode { get; }
        public LicenseStatusMode Edition { get; }
        public LicenseStatusMode Status { get; }

        // Subscriptions and maintenance are facts only the licence server can tell; without its answer
        // there is no subscription and no maintenance.
        public SubscriptionStatus SubscriptionStatus => IsValid() ? SubscriptionStatus.Active : SubscriptionStatus.ExpiredNoServer;
        public DateTime ActiveMaintenanceTo => DateTime.MinValue;
        public DateTime? CardExpiryDelPending => null;
        public bool HasMaintenanceReminder => false;
        public bool CloudConnectEnterpriseSubscription => IsValid() && HasServerFlag(nameof(CloudConnectEnterpriseSubscription));
        public string StatusMessage => Message;

        public void Apply(LicenseStatusMode effectiveMode) => manager.Apply(this, effectiveMode);
        public void ContinueOveruse() => manager.ContinueOveruse(Key);
        public void RefreshFromServer() => manager.RefreshFromServer(Key);
        public bool HasServerFlag(string FlagName) => serverValues.TryGetValue(FlagName, out var value) && bool.TryParse(value, out var flag) && flag;
        public string ServerValue(string ParamName) => serverValues.TryGetValue(ParamName, out var value) ? value : null;
        public void LockLicense() => manager.Lock();

        public bool IsFreeMode() => EffectiveMode == LicenseStatusMode.Free;
        public bool IsStdMode() => EffectiveMode == LicenseStatusMode.Standard;
        public bool IsProMode() => EffectiveMode == LicenseStatusMode.Professional;
        public bool IsSidekickMode() => EffectiveMode == LicenseStatusMode.Sidekick;
        public bool IsCloudConnectEnabled() => IsValid() && (IsProMode() || IsSidekickMode());
        public bool IsMaintenanceActive() => IsValid() && ActiveMaintenanceTo >= DateTime.Now;

        public LicenseStatusMode GetStatus() => Status;
        public LicenseStatusMode LicenseStatus() => EffectiveMode;
        public LicenseStatusMode GetStatusMode() => EffectiveMode;
        public LicenseStatusMode StatusMode() => EffectiveMode;
        public LicenseStatusMode GetMode() => EffectiveMode;
        public LicenseStatusMode GetEdition() => Edition;
        public LicenseStatusMode GetLicenseData() => EffectiveMode;

        public bool IsStatusApplied() => Applied;

        /// <summary>Valid: a licensed or trial status with no fault.</summary>
        public bool IsValid() => Reason == InvalidReason.None &&
            (Status == LicenseStatusMode.Licensed || Status == LicenseStatusMode.Licensed_Unrestricted || Status == LicenseStatusMode.Trial);

        public bool IsActive() => IsValid();
        public bool IsActivated() => Applied && CanRun();

        /// <summary>Every licence runs (an unlicensed or expired one in Free mode) unless it is locked.</summary>
        public bool CanRun() => Reason != InvalidReason.LOCKED;
        public bool CanTrace() => CanRun() && EffectiveMode != LicenseStatusMode.Unknown;

        /// <summary>App Store copies get their entitlement from the store and are never asked for a key.</summary>
        public bool IsPromptSuppressed() => Source == EntitlementSource.AppStore;

        public InvalidReason GetInvalidReason() => Reason;
        public string GetMessage() => Message;
        public ExceptionBundle GetError() => Error;
        public string GetKey() => Key;
        public string GetLicenseKey() => Key;
        public string Username() => User;

        public EntitlementSource B() => Source;
        public bool C() => !string.IsNullOrEmpty(Key);
        public LicenseStatusMode D() => EffectiveMode;
        public LicenseStatusMode c() => EffectiveMode;
        public LicenseStatusMode d() => EffectiveMode;
        public ExceptionBundle f() => Error;
        public string k() => Key;
        public string o() => Contact;
        public InvalidReason p() => Reason;
        public string r() => User;
        public string S() => Email;

        public void Dispose()
        {
        }
    }
}
