using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace Panels
{
    /// <summary>The fields of UpgradeNoticeWindow (the other half of the class).</summary>
    public partial class UpgradeNoticeWindow
    {
        static IxdaRex.Mac.BetterModalController CoT;
    }
}
