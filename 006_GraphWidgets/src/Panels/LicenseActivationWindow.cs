/*
 * A modal whose submit action, when it matches StringCache.ge(), validates three values taken from
 * AppDelegate.D(). It then completes the waiting result and closes itself.
 */
using App.StringTables;
using AppShell;
using Callbacks;
using TraceWindows;

namespace Panels
{
	public partial class LicenseActivationWindow : GraphWidgets.Ip
	{
		protected override IxdaRex.Mac.BetterModalController GetCurrentModal () => Col;
		protected override void SetCurrentModal (IxdaRex.Mac.BetterModalController controller) => Col = controller;

		public LicenseActivationWindow () : base (StringCache.CachedString976 (), true, StringCache.bC ())
		{
			this.B ().A (new Licensing2.OnSubmitHandler (this.OnSubmit));
		}

		bool OnSubmit (string action)
		{
			if (action == StringCache.ge ()) {
				this.ValidateLicense ();
				return true;
			}
			return false;
		}

		async void ValidateLicense ()
		{
			var license = await AppDelegate.b ().ValidateLicenseKeyAsync (AppDelegate.D ().k (), AppDelegate.D ().r (), AppDelegate.D ().S ());
			var result = new Hd ();
			result.A (DialogResultKind.Succeeded);
			result.A (license);
			// The license is wrapped in an Hd marked Succeeded. TrySetResult ignores a second
			// completion attempt instead of throwing.
			this.Cfa.TrySetResult (result);
			this.ForceClose ();
		}
	}
}
