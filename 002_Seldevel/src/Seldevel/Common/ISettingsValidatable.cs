using System.Reflection;

namespace Seldevel.Common
{
    /// <summary>
    /// Marks an object whose settings are checked before it is used.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public interface ISettingsValidatable
    {
    }
}
