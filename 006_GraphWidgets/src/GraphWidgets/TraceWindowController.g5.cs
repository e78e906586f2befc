using Seldevel.ViewModel;

namespace GraphWidgets
{
	// The names AppDelegate reads a trace window by (the saved window layout, the session a window shows).
	public partial class TraceWindowController
	{
		/// <summary>The window's state as the saved layout keeps it; null when it has no trace data.</summary>
		public TraceWindowDetails GetWindowDetails() => GetSummaryView();

		/// <summary>The id of the session the window shows.</summary>
		public string SessionID => ViewModel?.GetSessionId();
	}
}
