using System;

namespace MagHubClient
{
    /// <summary>
    /// A message a Magneto client received from the hub.
    /// </summary>
    public class MagHubMessageHandlerEventArgs : EventArgs
    {
        public MagHubMessageHandlerEventArgs(object message)
        {
            Message = message;
        }

        public object Message { get; }
    }
}
