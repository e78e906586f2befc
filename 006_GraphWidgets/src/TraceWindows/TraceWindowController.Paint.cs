namespace TraceWindows
{
	public partial class TraceWindowController
	{
		/// <summary>
		/// Makes sure the content is loaded and laid out (so the splitter and the grid's columns read their real
		/// sizes), as before a snapshot of the window's layout is taken.
		/// </summary>
		public void EnsurePainted()
		{
			var view = View;
			if (view == null)
				return;
			view.LayoutSubtreeIfNeeded();
			view.Display();
		}

		/// <summary>The time graphs of the window.</summary>
		public IxdaRex.Mac.TimeGraphController2 GetTimeGraphController() => TimeGraph;
	}
}
