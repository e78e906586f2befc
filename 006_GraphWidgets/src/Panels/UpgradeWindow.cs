/*
 * An Ip-based modal for the page named by CachedString977, passing true where LicenseKeyWindow
 * passes awaitResult.
 */
using App.StringTables;

namespace Panels
{
	public partial class UpgradeWindow : GraphWidgets.Ip
	{
		protected override IxdaRex.Mac.BetterModalController GetCurrentModal () => CoM;
		protected override void SetCurrentModal (IxdaRex.Mac.BetterModalController controller) => CoM = controller;

		public UpgradeWindow () : base (StringCache.CachedString977 (), true, StringCache.bC ()) { }
	}
}
