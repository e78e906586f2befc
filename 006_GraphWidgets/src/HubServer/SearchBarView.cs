/*
 * A flipped bar with a hide button on the left and an EscapeSearchField filling the remaining
 * width. Clicking the button asks the enclosing TraceGridView to hide its search window. The
 * button's image and opacity follow the view's effective appearance and are refreshed whenever
 * that appearance changes.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

using AppShell;
using App.StringTables;

namespace HubServer
{
	public class SearchBarView : NSView
	{
		public const float ButtonHeight = 30;

		public EscapeSearchField SearchField;

		readonly NSButton hideButton;
	public SearchBarView(CGRect frame) : base(frame)
		{
			SearchField = new EscapeSearchField();
			hideButton = new FlippedButton(new CoreGraphics.CGRect(0, 0, 50, ButtonHeight))
			{
				BezelStyle = NSBezelStyle.Rounded
			};
			hideButton.SetButtonType(NSButtonType.MomentaryChange);
			hideButton.Cell.ImageScale = NSImageScale.ProportionallyUpOrDown;
			hideButton.Activated += OnHideClicked;

			UpdateButtonImage();

			AddSubview(hideButton);
			AddSubview(SearchField);
		}

		public SearchBarView(IntPtr handle) : base(handle)
		{
		}

		public override bool IsFlipped
		{
			get => true;
		}

		void UpdateButtonImage()
		{
			string imageName = StringCache.DL();
			// Default image at 20% opacity, switched below for appearances whose name contains the
			// checked string.
			hideButton.AlphaValue = 0.2f;

			if (EffectiveAppearance.Name.Contains(StringCache.ay()))
			{
				imageName = StringCache.Dk();
				// The alternate appearance gets a different image and 60% opacity.
				hideButton.AlphaValue = 0.6f;
			}

			hideButton.Image = AppDelegate.LoadImageResource(imageName);
		}

		void OnHideClicked(object sender, EventArgs e)
		{
			// If the superview is not a TraceGridView, the cast yields null and the next call
			// throws.
			var superview = this.Superview as IxdaRex.Mac.TraceGridView;
			superview.HideSearchWindow(false);
		}

		public override void ViewDidChangeEffectiveAppearance()
		{
			base.ViewDidChangeEffectiveAppearance();
			// The button image must be refreshed by hand because it was chosen for the previous
			// appearance.
			UpdateButtonImage();
			NeedsDisplay = true;
		}

		public override void Layout()
		{
			// For example, with bounds 400 wide and a 50-wide button, the field is 330 wide at x
			// 60, leaving 10 points on each side of it. The field is 22 high and sits at y 4 from
			// the top.
			var fieldSize = new CGSize(Bounds.Width - hideButton.Frame.Width - 20, EscapeSearchField.SearchFieldHeight);
			SearchField.SetFrameSize(fieldSize);
			SearchField.SetFrameOrigin(new CGPoint(hideButton.Frame.Width + 10, 4));
			// The button always stays 50 wide and takes the full bar height, so the button width
			// read above stays correct.
			hideButton.SetFrameSize(new CGSize(50, Bounds.Height));
			hideButton.SetFrameOrigin(new CGPoint(5, 2));
			base.Layout();
		}

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();
		}
	}
}
