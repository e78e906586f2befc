/*
 * Shows an HTML page with a countdown button. When locked, the window lacks a close control for
 * ten seconds after DateShown. A 100 ms timer refreshes the button and restores Closable once the
 * time runs out.
 */
using System;
using System.Linq;
using App.StringTables;
using AppKit;
using Foundation;
using LiteHtmlSharp.Mac;
using IxdaRex.Mac;

namespace Panels
{
	public partial class LockedCountdownWindow : GraphWidgets.Ip
	{
		protected override IxdaRex.Mac.BetterModalController GetCurrentModal () => CoK;
		protected override void SetCurrentModal (IxdaRex.Mac.BetterModalController controller) => CoK = controller;
		LiteHtmlNSButton CountdownButton () => base.B ().LiteHtmlView.ViewElements.FirstOrDefault (viewElement => viewElement is LiteHtmlNSButton button && button.ID == StringCache.CachedString1020 ()) as LiteHtmlNSButton;
		
		/// <summary>
		/// Rounded seconds left of a fixed 10 s. Shown at T and checked at T+3.4 s, this gives 6.6,
		/// rounded to 7.
		/// </summary>
		int SecondsRemaining () => (int)Math.Round ((this.DateShown.AddSeconds (10) - DateTime.UtcNow).TotalSeconds);

		public LockedCountdownWindow (bool awaitResult, bool locked) : base (StringCache.CachedString975 (), awaitResult, StringCache.bC ())
		{
			this.CoL = locked;
			this.B ().LiteHtmlView.CustomTagViewHasSetup += this.OnCustomTagViewSetup;
			if (locked) {
				this.B ().StyleMask = NSWindowStyle.Titled;
				this.Cok = NSTimer.CreateRepeatingScheduledTimer (TimeSpan.FromMilliseconds (100), this.OnTimerTick);
			}
		}

		void OnCustomTagViewSetup (ICustomTagView view)
		{
			if (this.CountdownButton () != null) {
				this.UpdateButtonTitle ();
			}
		}

		void UpdateButtonTitle ()
		{
			var remaining = this.SecondsRemaining ();
			var text = this.CoL && remaining > 0 ? remaining.ToString () : StringCache.aq ();
			// The button's Value serves as the format string. Its placeholder gets the count, or
			// StringCache.aq() when unlocked or finished.
			this.CountdownButton ().Title = string.Format (this.CountdownButton ().Value, text);
		}

		void OnTimerTick (NSTimer timer)
		{
			if (this.CountdownButton () != null) {
				this.UpdateButtonTitle ();
			}
			// At zero or less, Closable is added back and the timer stops. Cok keeps its reference
			// until Closed clears it.
			if (this.SecondsRemaining () <= 0) {
				this.B ().StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable;
				this.Cok.Invalidate ();
			}
		}

		public override void Closed ()
		{
			base.Closed ();
			if (this.Cok != null) {
				this.Cok.Invalidate ();
				this.Cok = null;
			}
		}
	}
}
