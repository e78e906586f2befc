/*
 * Loads the alert log into a table controller, wraps the controller's table in a vertically
 * scrolling, resizable view and hands that view to an ActionBarPanel. The panel gets one menu
 * entry that runs the controller's refresh action and a second handler that cancels loading.
 * Loading finishes before any view is built, so the table is already filled when shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AppKit;
using CoreGraphics;

using App.StringTables;
using TraceWindows;

namespace HubServer
{
	public static class AlertLogBuilder
	{
		public static async Task ShowAlertLogAsync(NSWindow window = null)
		{
			if (window != null && !window.IsVisible)
			{
				window = null;
			}

			var controller = new AlertLogViewController();
			await controller.LoadAlertsAsync();

			var frame = new CGRect(0, 0, 800, 400);
			var scrollView = new NSScrollView(frame);
			scrollView.BackgroundColor = NSColor.Clear;
			scrollView.DrawsBackground = false;
			scrollView.HasVerticalScroller = true;
			scrollView.HasHorizontalScroller = false;
			scrollView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			scrollView.DocumentView = controller.TableView;

			var actionBar = new ActionBarPanel(scrollView, StringCache.CachedString916());
			actionBar.A(new List<MenuEntry>
			{
				new MenuEntry
				{
					Title = StringCache.Bp(),
					Action = controller.RefreshActions
				}
			});
			// The controller keeps this panel so that RefreshActions can call back into it.
			controller.ActionBar = actionBar;
			actionBar.A((sender, e) => controller.CancelLoad());
			actionBar.c();
		}
	}
}
