/*
 * Menu item built from a share entry's Target and DisplayDate.
 */
using Seldevel.Share;

namespace Panels
{
	public class ShareEntryMenuItem : GraphWidgets.Iw
	{
		public ShareEntryMenuItem (AppKit.NSMenu menu, AppKit.NSMenuItem menuItem, ShareEntry entry) : base (menu, menuItem, entry.Target, entry.DisplayDate)
		{

		}
	}
}
