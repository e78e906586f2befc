/*
 * Collects a username and key code from an HTML-rendered form, then checks them. It either hands
 * the validated license back as a result, or applies it and closes. Submit and Enter in either
 * field both run ApplyLicense. ApplyLicense checks the username, the key code and
 * CanApplyLicenseKey in that order, stopping at the first failure with a message placed under the
 * field via HC.A.
 */
using System;
using System.Linq;
using App.StringTables;
using AppKit;
using AppShell;
using Callbacks;
using CoreGraphics;
using LiteHtmlSharp.Mac;
using LocalizationResources;
using TraceWindows;

namespace Panels
{
	public partial class LicenseKeyWindow : GraphWidgets.Ip
	{
		protected override IxdaRex.Mac.BetterModalController GetCurrentModal () => Com;
		protected override void SetCurrentModal (IxdaRex.Mac.BetterModalController controller) => Com = controller;

		/// <summary>
		/// The first LiteHtmlNSInput is used as the username field and the last as the key code
		/// field. With only one input, both return the same control.
		/// </summary>
		NSTextField UsernameField () => base.B ().LiteHtmlView.ViewElements.First (viewElement => viewElement is LiteHtmlNSInput) as NSTextField;

		NSTextField KeyCodeField () => base.B ().LiteHtmlView.ViewElements.Last (viewElement => viewElement is LiteHtmlNSInput) as NSTextField;

		public LicenseKeyWindow (bool awaitResult) : base (StringCache.CachedString978 (), awaitResult, StringCache.bC ())
		{
			this.B ().A (new Licensing2.OnSubmitHandler (this.OnSubmit));
			this.UsernameField ().BecomeFirstResponder ();
			this.UsernameField ().Activated += this.OnFieldActivated;
			this.KeyCodeField ().Activated += this.OnFieldActivated;
			// Prefill only when not in free mode, C() is true and k() has text. The r() value is
			// cut to 39 characters, so a 45-character value keeps its first 39.
			if (!AppDelegate.D ().IsFreeMode () && AppDelegate.D ().C () && !string.IsNullOrEmpty (AppDelegate.D ().k ())) {
				this.KeyCodeField ().StringValue = AppDelegate.D ().k ();
				if (!string.IsNullOrEmpty (AppDelegate.D ().r ())) {
					this.UsernameField ().StringValue = AppDelegate.D ().r ().Length <= 39 ? AppDelegate.D ().r () : AppDelegate.D ().r ().Substring (0, 39);
				}
			}
		}

		void OnFieldActivated (object sender, EventArgs e) => this.ApplyLicense ();

		bool OnSubmit (string action)
		{
			if (action == StringCache.CachedString979 ()) {
				this.ApplyLicense ();
				return true;
			}
			return false;
		}

		async void ApplyLicense ()
		{
			// ApplyLicense is async void, so this catch is where its exceptions get reported, via
			// ExceptionReporter against B().
			try {
				var username = this.UsernameField ().StringValue;
				if (string.IsNullOrWhiteSpace (username)) {
					this.UsernameField ().BecomeFirstResponder ();
					var fieldRect = this.UsernameField ().ConvertRectToView (this.UsernameField ().Bounds, null);
					var screenRect = base.B ().ConvertRectToScreen (fieldRect);
					HC.A (Strings.LicenseEntryUsernameRequired, new CGPoint (screenRect.GetMidX (), screenRect.Bottom));
					return;
				}
				var keyCode = this.KeyCodeField ().StringValue;
				if (string.IsNullOrWhiteSpace (keyCode)) {
					this.KeyCodeField ().BecomeFirstResponder ();
					var fieldRect = this.KeyCodeField ().ConvertRectToView (this.KeyCodeField ().Bounds, null);
					var screenRect = base.B ().ConvertRectToScreen (fieldRect);
					HC.A (Strings.LicenseEntryKeycodeRequired, new CGPoint (screenRect.GetMidX (), screenRect.Bottom));
					return;
				}
				string errorMessage;
				if (!AppDelegate.b ().CanApplyLicenseKey (keyCode, out var keyInfo, out errorMessage)) {
					this.KeyCodeField ().BecomeFirstResponder ();
					var fieldRect = this.KeyCodeField ().ConvertRectToView (this.KeyCodeField ().Bounds, null);
					var screenRect = base.B ().ConvertRectToScreen (fieldRect);
					// This point is lowered by half the field's height from the bottom edge used
					// by the two checks above.
					HC.A (errorMessage, new CGPoint (screenRect.GetMidX(), screenRect.Bottom - (screenRect.Height / 2)));
					return;
				}
				// Clears HideMaintReminderTill and saves client settings before the license call,
				// so the change is stored even if validation then throws.
				AppDelegate.H ().HideMaintReminderTill = default;
				AppDelegate.g ().SaveClientSettings (AppDelegate.g ().GetClientSettings ());
				var license = await AppDelegate.b ().ValidateLicenseKeyAsync (keyCode, username, null);
				// When license.f() is set and keyInfo.e() is true, only an alert sheet is shown
				// and the window stays open.
				if (license.f () != null && keyInfo.e ()) {
					var displayMessage = license.f ().ShortDisplayMessage;
					var alert = NSAlert.WithMessage (displayMessage, Strings.DialogOkayButton, null, null, Strings.LicenseServerCheckRequired);
					alert.BeginSheet (base.B ());
				} else {
					var apply = true;
					var mode = license.d ();
					// A mode differing from the current one needs ConfirmModeSwitch. Declining
					// leaves apply false, so nothing is applied and the window stays open.
					if (AppDelegate.D ().D () != license.d ()) {
						if (LicenseActivator.ConfirmModeSwitch (license.d ())) {
							mode = license.d ();
						} else {
							apply = false;
						}
					}
					if (apply) {
						// When CfA is set, the caller receives license and mode through Cfa.
						// Otherwise the license is applied here and the window closes.
						if (this.CfA) {
							var result = new Hd ();
							result.A (DialogResultKind.Succeeded);
							result.A (license);
							result.A (mode);
							this.Cfa.TrySetResult (result);
						} else {
							license.Apply (mode);
							this.ForceClose ();
						}
					}
				}
			} catch (Exception ex) {
				ExceptionReporter.Instance.ShowException (ex, false, base.B ());
			}
		}
	}
}
