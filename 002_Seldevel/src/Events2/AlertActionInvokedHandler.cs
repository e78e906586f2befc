/*
 * Awaitable callback that gets an alert and the action invoked on it.
 */
using System.Threading.Tasks;
using Seldevel.Alerts;

namespace Events2;

public delegate Task AlertActionInvokedHandler(Alert alertInstance, AlertAction action);
