using System.Threading.Tasks;
using Seldevel.Model;

namespace Events2;

/// <summary>
/// Signature of these events
/// </summary>
public delegate Task HostNameChangedHandler(IHostNameResolutionArgs args);
