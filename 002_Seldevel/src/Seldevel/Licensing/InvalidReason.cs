/*
 * Reasons a license is invalid, numbered implicitly from None 0 to TOO_MANY_ONLINE_ACTIVATIONS 26,
 * so inserting a member shifts every later value.
 */
using Remoting;
using System.Reflection;

namespace Seldevel.Licensing
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public enum InvalidReason
    {
        None, KeyNotOK, InvalidSignature, BundleExpired, MaintenanceExpired, StopTimeExpired, SubscriptionExpired,
        EditionNotEntitled, MachineIDMismatch, VersionMismatch, KeyCodeMismatch, InvalidKeyString, ServerCheckRequired,
        KeyMaintenanceExpired, TempKeyExpired, WrongProduct, TrialExpired, Overuse, EffectiveModeNotEntitled,
        ExceptionOccured,
        NOT_ACTIVATED, UPGRADE_REQUIRED, LOCKED, VERIFICATION_SERVICE_UNREACHABLE, VERIFICATION_SERVICE_RESPONSE_INVALID,
        TOO_MANY_ACTIVATIONS, TOO_MANY_ONLINE_ACTIVATIONS,
        /// <summary>
        /// These aliases share values: NO_FAULT is 0, MAINTENANCE_EXPIRED 4 and al 12. For those
        /// values, Enum.ToString may return either name.
        /// </summary>
        NO_FAULT = None, MAINTENANCE_EXPIRED = MaintenanceExpired, al = ServerCheckRequired
    }
}
