using System;
using AppKit;
using CoreGraphics;

namespace HubServer
{
	/// <summary>The accessory view of the sample-file loading alert: a determinate progress bar from 0 to 100 %.</summary>
	public class LoadProgressView : NSView
	{
		private readonly NSProgressIndicator progress;

		public LoadProgressView() : base(new CGRect(0, 0, 300, 20))
		{
			progress = new NSProgressIndicator(new CGRect(0, 2, 300, 16))
			{
				Indeterminate = false,
				MinValue = 0d,
				MaxValue = 100d
			};
			AddSubview(progress);
		}

		/// <summary>Shows the loading progress (percent, clamped to 0..100); safe to call from any thread.</summary>
		public void A(float percent)
		{
			double value = Math.Max(0d, Math.Min(100d, percent));
			BeginInvokeOnMainThread(() => progress.DoubleValue = value);
		}
	}
}
