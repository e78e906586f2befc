/*
 * Provides a titled, resizable window whose content view, controller and delegate are exposed as
 * trace-specific types by casting the AppKit properties. It yields key and main status to
 * BetterModalController: while modality is enforced it reorders windows and refuses, and on
 * becoming key it closes all modals.
 */
using System;
using System.Reflection;
using AppKit;
using CoreGraphics;
using IxdaRex.Mac;

namespace TraceWindows
{
	public class TraceWindow : NSWindow
	{
		public TraceWindow()
			: base(CGRect.Empty, NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable, NSBackingStore.Buffered, defer: false, screen: NSScreen.MainScreen)
		{
			// Lets AppKit rebuild the Tab order as views are added or removed.
			AutorecalculatesKeyViewLoop = true;
		}

		[Obfuscation(Exclude = true)]
		public new TraceWindowController ContentViewController
		{
			get { return (TraceWindowController) base.ContentViewController; }
			// The field is also set so GetTraceViewController can return it; it stays null until a
			// controller is assigned through this setter.
			set { this.traceViewController = value; base.ContentViewController = value; }
		}

		public TraceWindowController GetTraceViewController()
		{
			return traceViewController;
		}

		[Obfuscation(Exclude = true)]
		public new BaseTraceWindowContentView ContentView
		{
			get { return (BaseTraceWindowContentView) base.ContentView; }
			set { base.ContentView = value; }
		}

		TraceWindowController traceViewController;

		[Obfuscation(Exclude = true)]
		public new TraceWindowDelegate Delegate
		{
			get { return (TraceWindowDelegate) base.Delegate; }
			set { base.Delegate = value; }
		}

		public override void BecomeKeyWindow()
		{
			base.BecomeKeyWindow();
			BetterModalController.CloseAll();
		}

		public override bool CanBecomeKeyWindow
		{
			get
			{
				if (BetterModalController.IsModalityEnforced) {
					BetterModalController.EnforceOrdering();
					return false;
				}
				return true;
			}
		}

		public override bool CanBecomeMainWindow
		{
			get
			{
				if (BetterModalController.IsModalityEnforced) {
					BetterModalController.EnforceOrdering();
					return false;
				}
				return true;
			}
		}
	}
}
