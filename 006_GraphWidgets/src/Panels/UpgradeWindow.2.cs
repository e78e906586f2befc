using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace Panels
{
    /// <summary>The fields of UpgradeWindow (the other half of the class).</summary>
    public partial class UpgradeWindow
    {
        static IxdaRex.Mac.BetterModalController CoM;
    }
}
