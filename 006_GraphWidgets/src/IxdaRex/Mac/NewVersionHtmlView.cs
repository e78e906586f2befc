/*
 * Creates an HTML view whose helper, a Callbacks.gx, is built from this view, two cached strings
 * and a dictionary holding the given HTML message under a cached key, and is exposed through
 * BundleHelper.
 */
using LiteHtmlSharp.Mac;
using CoreGraphics;
using App.StringTables;

namespace IxdaRex.Mac
{
	[System.Reflection.Obfuscation (ApplyToMembers = true)]
	public class NewVersionHtmlView : LiteHtmlNSView
	{
		Callbacks.gx bundleHelper;
		public Callbacks.gx BundleHelper {
			get { return bundleHelper; }
			private set { bundleHelper = value; }
		}
		
		public NewVersionHtmlView(string htmlMessage) : base (CGRect.Empty, Callbacks.gx.bVe)
		{
			var nibName = StringCache.Ck ();
			var baseUrl = StringCache.bC ();

			var animator = new System.Collections.Generic.Dictionary<string, object> {
				{ StringCache.CL (), htmlMessage }
			};

            BundleHelper = new Callbacks.gx (null, this, nibName, baseUrl, animator);
		}
	}
}
