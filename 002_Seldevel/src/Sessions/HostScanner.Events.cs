using App.Common;

namespace Sessions
{
    public partial class HostScanner
    {
        /// <summary>The scan hub's end-of-scan text is the scanner's Completed event.</summary>
        event TextChangedHandler IEventHub.TextChanged
        {
            add { Completed += value; }
            remove { Completed -= value; }
        }
    }
}
