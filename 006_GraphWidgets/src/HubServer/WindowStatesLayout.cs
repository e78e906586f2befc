using System;
using Newtonsoft.Json;
using Seldevel.ViewModel;

namespace HubServer
{
    /// <summary>
    /// The open trace and summary windows of a workspace (their targets, frames and views), as
    /// saved with the squad and restored when it is opened again.
    /// </summary>
    public class WindowStatesLayout
    {
        /// <summary>
        /// The marker of this layout format in a saved workspace (WorkspaceLayoutStore tells the
        /// formats apart by it).
        /// </summary>
        [JsonProperty("ixdarex-mac")]
        public int FormatVersion { get; set; } = 1;

        public TraceWindowDetails[] TraceWindows { get; set; } = Array.Empty<TraceWindowDetails>();

        public SummaryWindowDetails[] SummaryWindows { get; set; } = Array.Empty<SummaryWindowDetails>();
    }
}
