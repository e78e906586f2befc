/*
 * Menu item whose Activated event wraps each subscribed handler, so an exception the handler
 * throws is shown through the shared exception reporter instead of escaping into the menu's native
 * callback. A dictionary maps each original handler to its wrapper so that the same handler can be
 * unsubscribed later.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AppKit;
using Foundation;

namespace TraceWindows
{
	public class TrackedMenuItem : NSMenuItem
	{
		public TrackedMenuItem(string title) : base(title)
		{
		}

		public TrackedMenuItem(string title, string keyEquivalent) : base(title, keyEquivalent)
		{
		}

		public TrackedMenuItem()
		{
		}

		private readonly Dictionary<EventHandler, EventHandler> wrappers = new Dictionary<EventHandler, EventHandler>(16);

		[Obfuscation(Exclude = true)]
		public new event EventHandler Activated
		{
			add {
				AddHandler(value);
			}
			remove {
				RemoveHandler(value);
			}
		}

		private void AddHandler(EventHandler handler)
		{
			// Adding a handler that is already present is ignored, so a handler subscribed twice
			// runs once and a single remove detaches it.
			if (!wrappers.TryGetValue(handler, out EventHandler existing))
			{
				var wrapper = new EventHandler((sender, args) =>
				{
					try
					{
						handler(sender, args);
					}
					catch (Exception error)
					{
						ExceptionReporter.Instance.ShowErrorDialog(error);
					}
				});

				wrappers.Add(handler, wrapper);
				base.Activated += wrapper;
			}
		}

		private void RemoveHandler(EventHandler handler)
		{
			if (wrappers.TryGetValue(handler, out EventHandler wrapper))
			{
				base.Activated -= wrapper;
				wrappers.Remove(handler);
			}
		}
	}
}
