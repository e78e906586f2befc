using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace Panels
{
    /// <summary>The fields of LicenseActivationWindow (the other half of the class).</summary>
    public partial class LicenseActivationWindow
    {
        static IxdaRex.Mac.BetterModalController Col;
    }
}
