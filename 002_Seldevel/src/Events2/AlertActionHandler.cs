using System.Threading.Tasks;
using Seldevel.Alerts;

namespace Events2;

/// <summary>
/// Describes a handler for Alert Action events
/// </summary>
/// <param name="alertInstance">A reference to the alert that triggered this action event</param>
/// <param name="action">A reference to the action triggered by the user</param>
/// <param name="actionData">Any data required by the AlertAction.  Often a filepath or HTTP post value</param>
public delegate Task AlertActionHandler(Alert alertInstance, AlertAction action, string actionData);
