/*
 * Shows one of two HTML welcome pages, picked by AppDelegate.A().l(). It can add a countdown of
 * ShowWelcomeScreen seconds that closes the window when it ends. While Coj is true, CanClose
 * refuses a normal close.
 */
using System;
using System.Linq;
using App.StringTables;
using AppShell;
using Callbacks;
using Foundation;
using LiteHtmlSharp.Mac;
using IxdaRex.Mac;

namespace Panels
{
	public partial class WelcomeWindow : GraphWidgets.Ip
	{
		protected override IxdaRex.Mac.BetterModalController GetCurrentModal () => Coi;
		protected override void SetCurrentModal (IxdaRex.Mac.BetterModalController controller) => Coi = controller;
		LiteHtmlNSButton CountdownButton () => base.B ().LiteHtmlView.ViewElements.FirstOrDefault (viewElement => viewElement is LiteHtmlNSButton button && button.ID == StringCache.CachedString1020 ()) as LiteHtmlNSButton;

		/// <summary>
		/// A non-positive ShowWelcomeScreen counts as zero, and with zero no timer is started.
		/// </summary>
		int WelcomeDelaySeconds ()
		{
			if (AppDelegate.H ().ShowWelcomeScreen > 0) {
				return AppDelegate.H ().ShowWelcomeScreen;
			}
			return 0;
		}

		/// <summary>
		/// Example: with ShowWelcomeScreen at 5, a tick 2.3 s after DateShown gives 2.7, rounded to
		/// 3.
		/// </summary>
		int SecondsRemaining () => (int)Math.Round ((this.DateShown.AddSeconds (this.WelcomeDelaySeconds ()) - DateTime.UtcNow).TotalSeconds);

		public WelcomeWindow (bool showCountdown) : base (AppDelegate.A ().l () ? StringCache.CachedString974 () : StringCache.CachedString973 (), false, StringCache.bC ())
		{
			this.Coj = showCountdown;
			this.B ().DidResignKey += this.OnResignKey;
			this.B ().LiteHtmlView.CustomTagViewHasSetup += this.OnCustomTagViewSetup;
			base.B ().A (new Licensing2.OnCloseHandler (this.OnClose));
			if (showCountdown && this.WelcomeDelaySeconds () > 0) {
				this.CoJ = NSTimer.CreateRepeatingScheduledTimer (TimeSpan.FromMilliseconds (100), this.OnTimerTick);
			}
		}

		void OnClose ()
		{
			// Acts only while the timer runs. It stops the timer, clears Coj so CanClose returns
			// true, and redraws the title with StringCache.aq().
			if (this.CoJ != null) {
				this.CoJ.Invalidate ();
				this.CoJ = null;
				this.Coj = false;
				this.UpdateButtonTitle ();
			}
		}

		void OnResignKey (object sender, EventArgs e)
		{
			// Losing key status during a running countdown closes the window at once.
			if (this.CoJ != null) {
				this.ForceClose ();
			}
		}

		void OnCustomTagViewSetup (ICustomTagView view) => this.UpdateButtonTitle ();

		protected override bool CanClose () => !this.Coj;

		void UpdateButtonTitle ()
		{
			if (this.CountdownButton () != null) {
				var remaining = this.SecondsRemaining ();
				var text = this.Coj && remaining > 0 ? remaining.ToString () : StringCache.aq ();
				this.CountdownButton ().Title = string.Format (this.CountdownButton ().Value, text);
			}
		}

		void OnTimerTick (NSTimer timer)
		{
			this.UpdateButtonTitle ();
			if (this.SecondsRemaining () <= 0) {
				this.ForceClose ();
			}
		}

		public override void Closed ()
		{
			base.Closed ();
			if (this.CoJ != null) {
				this.CoJ.Invalidate ();
				this.CoJ = null;
			}
		}
	}
}
