/*
 * Opens a Licensing2 window built from StringCache.gj() and bC() as a modal. GetOptions casts the
 * base window field back to Licensing2.
 */
using App.StringTables;
using Callbacks;

namespace GraphWidgets
{
	public partial class HelpWindow : IxdaRex.Mac.BetterModalController
	{
		protected override IxdaRex.Mac.BetterModalController GetCurrentModal () => CFQ;
		protected override void SetCurrentModal (IxdaRex.Mac.BetterModalController value) => CFQ = value;

		public static HelpWindow Open ()
		{
			var window = new Licensing2 (false, StringCache.gj (), StringCache.bC (), null);
			var help = new HelpWindow (window);
			help.Show ();
			return help;
		}

		protected Licensing2 GetOptions () => (Licensing2)this.window;

		HelpWindow (Licensing2 window) : base (window)
		{
		}
	}
}
