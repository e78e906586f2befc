/*
 * Awaitable delivery callback that takes the alert, action, condition, state, a force flag and
 * trace arguments.
 */
using System.Threading.Tasks;
using Seldevel.Alerts;
using Seldevel.Model;

namespace Events2;

public delegate Task AlertDeliveryHandler(Alert alert, AlertAction action, AlertCondition reason, AlertState mode, bool forceDeliver, ITraceEventArgs deliveryTraceArgs);
