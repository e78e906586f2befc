using System.Reflection;
using Seldevel.Licensing;

namespace Seldevel.Settings
{
    /// <summary>
    /// The saved window layout for one licence mode, as the layout JSON the windows wrote.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class LayoutInfo
    {
        public LicenseStatusMode Mode { get; set; }

        public string Layout { get; set; }
    }
}
