using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace Panels
{
    /// <summary>The fields of WelcomeWindow (the other half of the class).</summary>
    public partial class WelcomeWindow
    {
        /// <summary>The open welcome window.</summary>
        static IxdaRex.Mac.BetterModalController Coi;
        /// <summary>Whether the countdown runs (the window can't be closed meanwhile).</summary>
        bool Coj;
        /// <summary>The countdown timer.</summary>
        NSTimer CoJ;
    }
}
