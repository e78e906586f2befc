using System.Threading.Tasks;
using Seldevel.Alerts;

namespace Events2;

/// <summary>
/// Describes methods that handle alert actions.
/// </summary>
/// <param name="e">Arguments related to the alert.</param>
public delegate Task AlertActionFiredHandler(IClientAlertActionEventArgs e);
