using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace GraphWidgets
{
    /// <summary>The fields of DebugReportWindow (the other half of the class).</summary>
    public partial class DebugReportWindow
    {
        static IxdaRex.Mac.BetterModalController CFP;
        /// <summary>The times of the last clicks on the version text.</summary>
        Queue<System.DateTime> CFp;
    }
}
