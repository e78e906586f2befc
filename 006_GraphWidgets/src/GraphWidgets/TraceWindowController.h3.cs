using System.Threading.Tasks;
using Seldevel.Model;
using TraceWindows;

namespace GraphWidgets
{
	public partial class TraceWindowController
	{
		/// <summary>Shows the time graph of the host with this ID (as RestoreWindowDetailsAsync does for each saved host).</summary>
		public async Task AddTimeGraphHostAsync(int hostId)
		{
			IHost host = ViewModel.FindHost(hostId);
			if (host != null) {
				await base.GetHostSettings().AddHostAsync(host, ViewModel.GetSessionKey());
			}
		}
	}
}
