using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace Panels
{
    /// <summary>The fields of LockedCountdownWindow (the other half of the class).</summary>
    public partial class LockedCountdownWindow
    {
        /// <summary>The open locked window.</summary>
        static IxdaRex.Mac.BetterModalController CoK;
        /// <summary>Whether the licence is locked (the countdown runs).</summary>
        bool CoL;
        /// <summary>The countdown timer.</summary>
        NSTimer Cok;
    }
}
