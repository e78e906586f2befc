using System;
using System.Linq;
using AppKit;
using Seldevel.Model;

namespace GraphWidgets
{
	public partial class TraceWindowController
	{
		/// <summary>
		/// The target typed is the one this window already traces: brings the window to the front and selects the
		/// target's row (called off the main thread).
		/// </summary>
		private void SelectEquivalentTraceTarget(string target)
		{
			BeginInvokeOnMainThread(delegate {
				var table = base.GetTraceTable();
				var row = table.GetTargetHostRow();
				if (row != null) {
					int index = table.Rows.IndexOf(row);
					if (index >= 0) {
						table.SelectRow(index, false);
						table.ScrollRowToVisible(index);
					}
				}
				base.GetControlPanel().SetTarget(ViewModel.GetTargetName() ?? target ?? string.Empty, ViewModel.GetTargetAddress()?.ToString() ?? string.Empty);
				Window.MakeKeyAndOrderFront(Window);
			});
		}
	}
}
