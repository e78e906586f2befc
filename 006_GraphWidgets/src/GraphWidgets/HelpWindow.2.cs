using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace GraphWidgets
{
    /// <summary>The fields of HelpWindow (the other half of the class).</summary>
    public partial class HelpWindow
    {
        static IxdaRex.Mac.BetterModalController CFQ;
    }
}
