using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace Panels
{
    /// <summary>The fields of LicenseKeyWindow (the other half of the class).</summary>
    public partial class LicenseKeyWindow
    {
        static IxdaRex.Mac.BetterModalController Com;
    }
}
