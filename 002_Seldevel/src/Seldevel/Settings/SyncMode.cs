using System.Reflection;

namespace Seldevel.Settings
{
    [Obfuscation(ApplyToMembers = true)]
    public enum SyncMode
    {
        RelativeToNow,
        Exact
    }
}
