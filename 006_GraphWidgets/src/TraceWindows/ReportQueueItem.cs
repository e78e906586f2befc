using System.Threading.Tasks;
using AppKit;
using Seldevel.ExceptionManagement;

namespace TraceWindows
{
    /// <summary>
    /// An exception report waiting to be shown: the bundle, the window it happened in (and whether the caller
    /// named that window), who waits for the report to be dealt with, and the process it came from (a crash
    /// report of another process, which is ended when the user chooses to quit).
    /// </summary>
    public class ReportQueueItem
    {
        private ExceptionBundle bundle;
        private NSWindow window;
        private bool hasWindow;
        private TaskCompletionSource<bool> completion;
        private int? processId;

        public void A(ExceptionBundle value) => bundle = value;

        public void A(NSWindow value) => window = value;

        public void A(bool value) => hasWindow = value;

        public void A(TaskCompletionSource<bool> value) => completion = value;

        public void A(int? value) => processId = value;

        /// <summary>The bundle reported.</summary>
        public ExceptionBundle A() => bundle;

        /// <summary>The window the report belongs to.</summary>
        public NSWindow a() => window;

        /// <summary>Whether the caller named the window (the report is shown as its sheet).</summary>
        public bool b() => hasWindow;

        /// <summary>Completed once the report was dealt with.</summary>
        public TaskCompletionSource<bool> B() => completion;

        /// <summary>The id of the process the report came from, if another one.</summary>
        public int? C() => processId;
    }
}
