/*
 * Void callback that receives an IRemoteRecord instance as its only argument.
 */
using Events;

namespace Events2;

public delegate void SendSupportTicketEventHandler(IRemoteRecord host);
