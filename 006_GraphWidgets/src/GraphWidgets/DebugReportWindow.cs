/*
 * Opens a Licensing2 window as a modal and watches its submit actions. Four submits matching
 * StringCache.gi() within 1.5 seconds show an informational alert with version and debug text.
 * Submits that don't match are left unhandled.
 */
using System;
using System.Collections.Generic;
using App.StringTables;
using AppKit;
using AppShell;
using Callbacks;

namespace GraphWidgets
{
	public partial class DebugReportWindow : IxdaRex.Mac.BetterModalController
	{
		protected override IxdaRex.Mac.BetterModalController GetCurrentModal () => CFP;
		protected override void SetCurrentModal (IxdaRex.Mac.BetterModalController value) => CFP = value;

		public static DebugReportWindow Open ()
		{
			var window = new Licensing2 (false, StringCache.gI (), StringCache.bC (), null);
			var debugReport = new DebugReportWindow (window);
			debugReport.Show ();
			return debugReport;
		}

		DebugReportWindow (Licensing2 window) : base (window)
		{
			this.CFp = new Queue<DateTime> ();
			window.A (new Licensing2.OnSubmitHandler (this.OnSubmit));
		}

		bool OnSubmit (string action)
		{
			if (action == StringCache.gi ()) {
				this.RegisterClick ();
				return true;
			}
			return false;
		}

		void RegisterClick ()
		{
			this.CFp.Enqueue (DateTime.UtcNow);
			if (this.CFp.Count < 4) {
				return;
			}
			// After the fourth click the oldest time is dequeued, so at most three stay queued.
			// Example: clicks at 0, 0.4, 0.9 and 1.3 s give 1.3 - 0 ≤ 1.5, so the alert shows.
			// Clicks one second apart give 3 s, so it doesn't.
			var oldest = this.CFp.Dequeue ();
			if (DateTime.UtcNow - oldest <= TimeSpan.FromSeconds (1.5)) {
				var text = StringCache.Bq () + VersionInfo.J ();
				text += StringCache.gJ ();
				text += string.Join (Environment.NewLine, AppDelegate.b ().GetDebugInfo (true, true));
				text = text.Trim ('=', '\n');
				AlertPresenter.A (StringCache.BR (), text, NSAlertStyle.Informational);
			}
		}
	}
}
