/*
 * Places a window 20 points right of and 20 points below the top-left corner of another visible
 * key window, or centres it when there is none.
 */
using System;
using AppKit;
using CoreGraphics;

namespace HubServer
{
	public static class WindowCascade
	{
		private static CGPoint? GetCascadeOrigin(NSWindow window)
		{
			var keyWindow = NSApplication.SharedApplication.KeyWindow;
			if (keyWindow != null && keyWindow != window && keyWindow.IsVisible && keyWindow.Screen != null && keyWindow.OcclusionState.HasFlag(NSWindowOcclusionState.Visible))
				return new CGPoint(keyWindow.Frame.X + 20, keyWindow.Frame.Bottom - 20);

			return null;
		}

		public static void PlaceWindow(this NSWindow window)
		{
			var origin = GetCascadeOrigin(window);
			if (origin.HasValue)
			{
				window.SetFrameTopLeftPoint(origin.Value);
				return;
			}
			window.Center();
		}

		public static void PlaceWindowAround(this NSWindow window, Action action)
		{
			// The key window is read before the action runs, so a window that the action shows or
			// makes key does not change the target.
			var origin = GetCascadeOrigin(window);
			action();
			if (origin.HasValue)
			{
				window.SetFrameTopLeftPoint(origin.Value);
				return;
			}
			window.Center();
		}
	}
}
