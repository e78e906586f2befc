/*
 * Builds a titled 330×155 window holding a row of buttons above a read-only text view. It reports
 * which button was pressed through a TaskCompletionSource. Show returns the controller at once,
 * while ShowAsync hands back its task. That task completes with the zero-based button index, or is
 * cancelled when the window closes any other way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using AppShell;
using CoreGraphics;

namespace GraphWidgets
{
	public partial class MessageBoxWindow : IxdaRex.Mac.BetterModalController
	{
		protected override IxdaRex.Mac.BetterModalController GetCurrentModal () => CFx;
		protected override void SetCurrentModal (IxdaRex.Mac.BetterModalController controller) => CFx = controller;

		public static MessageBoxWindow Show (string title, string message, params string[] buttons)
		{
			var messageWindow = new NSWindow (new CGRect (0, 0, 330, 155), NSWindowStyle.Titled, NSBackingStore.Buffered, false) {AutorecalculatesKeyViewLoop = true};
			var messageBox = new MessageBoxWindow (messageWindow, title, message, buttons);
			messageBox.Show ();
			return messageBox;
		}

		public static Task<int> ShowAsync (string title, string message, params string[] buttons)
		{
			var messageBox = MessageBoxWindow.Show (title, message, buttons);
			return messageBox.GetResultSource ().Task;
		}

		public TaskCompletionSource<int> GetResultSource () => this.CFY;
		void SetResultSource (TaskCompletionSource<int> source) => this.CFY = source;

		MessageBoxWindow (NSWindow messageWindow, string title, string message, params string[] buttons) : base (messageWindow)
		{
			this.CFZ = new List<NSButton> ();
			this.SetResultSource (new TaskCompletionSource<int> ());
			messageWindow.Title = title ?? AppDelegate.a ();
			for (int j = 0; j < buttons.Length; j++) {
				// Copying j into index gives each click handler its own value instead of the
				// loop's final one.
				var index = j;
				var button = new NSButton { BezelStyle = NSBezelStyle.RegularSquare };
				button.Title = buttons[j];
				button.SizeToFit ();
				// Buttons are laid out from the right edge towards the left
				var origin = this.CFZ.LastOrDefault ()?.Frame.Location ?? new CGPoint (messageWindow.Frame.Width, 10);
				// The first button starts at (window width, 10), so an 80-point button lands at x
				// = 330 - (80 + 8) = 242. Each later button moves left of its predecessor's origin
				// by its own width plus 8.
				origin.X -= button.Frame.Width + 8;
				button.SetFrameOrigin (origin);
				button.Activated += (object sender, EventArgs e) => {
					this.GetResultSource ().SetResult (index);
					this.ForceClose ();
				};
				this.CFZ.Add (button);
				messageWindow.ContentView.AddSubview (button);
			}
			// Needs at least one button, since First() throws on an empty list. The text view
			// spans the content width, starting at the first button's Frame.Bottom.
			this.CFy = new NSTextView (new CGRect (0, this.CFZ.First ().Frame.Bottom, messageWindow.ContentView.Bounds.Width, messageWindow.ContentView.Bounds.Height - this.CFZ.First ().Frame.Bottom));
			this.CFy.Editable = false;
			this.CFy.BackgroundColor = NSColor.Clear;
			this.CFy.AutoresizingMask = NSViewResizingMask.WidthSizable;
			this.CFy.Value = message;
			this.CFy.SizeToFit ();
			this.CFy.TextContainerInset = new CGSize (20, 20);
			var requiredHeight = this.CFy.Frame.Height + this.CFZ.First ().Frame.Bottom;
			// The window only ever grows here: it changes size only when the text needs more
			// height than the content view has.
			if (requiredHeight > messageWindow.ContentView.Bounds.Height) {
				var frame = messageWindow.Frame;
				frame.Height = requiredHeight;
				messageWindow.SetFrame (frame, true);
			}
			messageWindow.ContentView.AddSubview (this.CFy);
		}

		/// <summary>
		/// After a button click SetResult has already run, so TrySetCanceled leaves the index in
		/// place.
		/// </summary>
		public override void Closed () => this.GetResultSource ().TrySetCanceled ();
	}
}
