/*
 * A button whose coordinate system has its origin at the top-left, so y grows downward.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace HubServer
{
	public class FlippedButton : NSButton
	{
		public override bool IsFlipped
		{
			get => true;
		}

		public FlippedButton(CGRect frame) : base(frame)
		{
		}
	}
}
