namespace Callbacks
{
    /// <summary>The data a time-graph view (AppShell.GraphViewBase) is drawn from; the views only hold it.</summary>
    public class PlotData
    {
    }
}
