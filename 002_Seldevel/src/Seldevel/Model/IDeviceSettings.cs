/*
 * Device preferences: whether the screen stays on, and a list of past targets.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Seldevel.Model
{
    [Obfuscation(ApplyToMembers = true)]
    public interface IDeviceSettings
    {
        bool KeepScreenOn { get; set; }
        List<string> TargetHistory { get; set; }
    }
}
