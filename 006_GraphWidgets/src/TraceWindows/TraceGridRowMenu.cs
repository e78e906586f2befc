using AppShell;

namespace TraceWindows
{
    /// <summary>The context menu of the trace window's hop grid: the host row menu of <see cref="TraceMenuBase"/> over the selected rows.</summary>
    public class TraceGridRowMenu : TraceMenuBase
    {
        public TraceGridRowMenu(ItemListProvider provider, HostService service) : base(provider, service)
        {
            BuildMenu();
        }
    }
}
