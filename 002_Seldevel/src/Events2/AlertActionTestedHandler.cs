using System.Threading.Tasks;
using Seldevel.Alerts;

namespace Events2;

/// <summary>
/// Describes methods that handle external, client-side alert actions.
/// </summary>
/// <param name="args">Arguments supplied by the client.</param>
public delegate Task AlertActionTestedHandler(IClientAlertActionEventArgs args);
