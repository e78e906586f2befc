using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace GraphWidgets
{
    /// <summary>The fields of MessageBoxWindow (the other half of the class).</summary>
    public partial class MessageBoxWindow
    {
        static IxdaRex.Mac.BetterModalController CFx;
        /// <summary>Completes with the index of the button chosen.</summary>
        TaskCompletionSource<int> CFY;
        List<NSButton> CFZ;
        NSTextView CFy;
    }
}
