/*
 * An Ip-based modal for the page named by CachedString982, passing true where LicenseKeyWindow
 * passes awaitResult.
 */
using App.StringTables;

namespace Panels
{
	public partial class UpgradeNoticeWindow : GraphWidgets.Ip
	{
		protected override IxdaRex.Mac.BetterModalController GetCurrentModal () => CoT;
		protected override void SetCurrentModal (IxdaRex.Mac.BetterModalController controller) => CoT = controller;

		public UpgradeNoticeWindow () : base (StringCache.CachedString982 (), true, StringCache.bC ()) { }
	}
}
