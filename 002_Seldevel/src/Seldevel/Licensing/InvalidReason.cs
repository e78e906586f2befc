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
        ExceptionOccured
    }
}
