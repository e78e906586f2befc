/*
 * Awaitable callback that receives the IRemoteFlag instance being deactivated as its one argument.
 */
using System.Threading.Tasks;
using Events;

namespace Events2;

public delegate Task ClientDeactivationHandler(IRemoteFlag host);
