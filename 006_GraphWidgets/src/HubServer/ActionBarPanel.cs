using System;
using System.Collections.Generic;

using AppKit;
using CoreGraphics;

using TraceWindows;

namespace HubServer
{
	/// <summary>
	/// A panel window showing a content view above a bar of buttons, one per menu entry (the alert
	/// log's window). A cancel handler runs when the panel closes, however it is closed.
	/// </summary>
	public class ActionBarPanel
	{
		const float BarHeight = 44f;
		const float ButtonWidth = 100f;
		const float ButtonHeight = 28f;
		const float Margin = 12f;

		readonly NSPanel panel;
		readonly NSView bar;
		readonly List<NSButton> buttons = new List<NSButton>();
		EventHandler cancelled;
		bool closed;

		public ActionBarPanel(NSView content, string title)
		{
			var contentFrame = content.Frame;
			var frame = new CGRect(0, 0, contentFrame.Width, contentFrame.Height + BarHeight);
			panel = new NSPanel(frame, NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable, NSBackingStore.Buffered, false)
			{
				Title = title ?? string.Empty,
				ReleasedWhenClosed = false
			};

			var root = new NSView(new CGRect(0, 0, frame.Width, frame.Height));
			content.Frame = new CGRect(0, BarHeight, contentFrame.Width, contentFrame.Height);
			content.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			root.AddSubview(content);

			bar = new NSView(new CGRect(0, 0, frame.Width, BarHeight));
			bar.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxYMargin;
			root.AddSubview(bar);

			panel.ContentView = root;
			panel.WillClose += OnWillClose;
		}

		/// <summary>The panel window.</summary>
		public NSPanel Window => panel;

		/// <summary>The buttons of the bar, in the order of the menu entries.</summary>
		public IReadOnlyList<NSButton> Buttons => buttons;

		/// <summary>Sets the bar's buttons: one per entry, right-aligned, each running its entry's action.</summary>
		public void A(List<MenuEntry> entries)
		{
			foreach (var button in buttons)
			{
				button.RemoveFromSuperview();
			}
			buttons.Clear();
			if (entries == null)
			{
				return;
			}
			nfloat x = bar.Frame.Width - Margin;
			for (int i = entries.Count - 1; i >= 0; i--)
			{
				MenuEntry entry = entries[i];
				x -= ButtonWidth;
				var button = new NSButton(new CGRect(x, (BarHeight - ButtonHeight) / 2, ButtonWidth, ButtonHeight))
				{
					Title = entry.Title ?? string.Empty,
					BezelStyle = NSBezelStyle.Rounded,
					AutoresizingMask = NSViewResizingMask.MinXMargin
				};
				Action action = entry.Action;
				button.Activated += (sender, e) => action?.Invoke();
				bar.AddSubview(button);
				buttons.Insert(0, button);
				x -= Margin / 2;
			}
		}

		/// <summary>Sets the handler run when the panel closes (the work behind it is cancelled).</summary>
		public void A(EventHandler onCancel)
		{
			cancelled = onCancel;
		}

		/// <summary>Shows the panel, centred, in front.</summary>
		public void c()
		{
			panel.Center();
			panel.MakeKeyAndOrderFront(null);
		}

		/// <summary>Closes the panel.</summary>
		public void d()
		{
			panel.Close();
		}

		void OnWillClose(object sender, EventArgs e)
		{
			if (closed)
			{
				return;
			}
			closed = true;
			panel.WillClose -= OnWillClose;
			cancelled?.Invoke(this, EventArgs.Empty);
		}
	}
}
