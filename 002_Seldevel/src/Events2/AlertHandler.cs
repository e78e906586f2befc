using System.Threading.Tasks;
using Seldevel.Controller;

namespace Events2;

/// <summary>
/// Function events will be called when a user has toggled the 'final hop only traces' checkbox
/// with the collector.  This is used to tell interested parties (such as the Hardware Lib)
/// that the underlying collector functionality has changed, and alert and delivery mode should
/// be updated to match.
/// </summary>
/// <param name="args">This event's arguments</param>
public delegate Task AlertHandler(IFinalHopOnlyChangedArgs args);
