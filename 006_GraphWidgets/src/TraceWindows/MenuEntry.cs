/*
 * Pairs a display title with the Action it runs.
 */
using System;

namespace TraceWindows
{
	public struct MenuEntry
	{
		public string Title;
		public Action Action;
	}
}
