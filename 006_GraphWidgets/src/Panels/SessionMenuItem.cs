/*
 * Wraps a session snapshot as a menu item, passing snapshot.g() and snapshot.J() to the base.
 */
using AppKit;
using Seldevel.Persistence;

namespace Panels
{
	public partial class SessionMenuItem : GraphWidgets.Iw
	{
		#region Properties
		public ISessionSnapshot GetSnapshot () => this.CoE;
		protected void SetSnapshot (ISessionSnapshot value) => this.CoE = value;
		#endregion

		public SessionMenuItem (NSMenu menu, NSMenuItem menuItem, ISessionSnapshot snapshot) : base (menu, menuItem, snapshot.g (), snapshot.J ())
		{
			this.SetSnapshot (snapshot);
		}
	}
}
