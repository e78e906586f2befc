/*
 * Builds a titled, closable, resizable window holding a 30 by 30 button that asks the window to
 * close, logging each step to the console. Because the WindowShouldClose delegate returns false,
 * AppKit refuses that close, so the window stays open and OnWillClose does not run from it.
 */
using Foundation;
using AppKit;
using System;

namespace TraceWindows
{
	public class MainWindow : NSWindow
	{
		public MainWindow() : base(CoreGraphics.CGRect.Empty, NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable, NSBackingStore.Buffered, false)
		{
            var btnClose = new NSButton(new CoreGraphics.CGRect(0, 0, 30, 30));
            btnClose.Activated += BtnClose_Activated;
			ContentView.AddSubview(btnClose);

			WindowShouldClose = WindowClose;
			WillClose += OnWillClose;
		}

		void OnWillClose(object sender, EventArgs ev)
		{
			Console.WriteLine("Window closed!");
		}

		void BtnClose_Activated(object sender, EventArgs e)
		{
			Console.WriteLine("Close called");
			PerformClose(this);
		}

		bool WindowClose(NSObject sender)
		{
			Console.WriteLine("Window should close!");
			//return true to allow the close, return false to refuse to close the window.
			return false;
		}

	}
}
