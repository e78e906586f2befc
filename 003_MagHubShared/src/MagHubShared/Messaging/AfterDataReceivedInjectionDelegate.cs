using System;

namespace MagHubShared.Messaging
{
    public delegate void AfterDataReceivedInjectionDelegate(Type messageType, int length, ref object message, ref Priority priority, ref bool handled);
}
