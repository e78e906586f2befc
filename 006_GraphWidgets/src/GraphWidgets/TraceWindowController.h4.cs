using System.Threading.Tasks;
using TraceWindows;

namespace GraphWidgets
{
	public partial class TraceWindowController
	{
		/// <summary>Adds the session's host with this id to the time graphs (as a restored layout lists them).</summary>
		public async Task AddTimeGraphHostAsync(int hostId)
		{
			var host = ViewModel.FindHost(hostId);
			if (host != null)
				await base.GetHostSettings().AddHostAsync(host, ViewModel.GetSessionKey());
		}
	}
}
