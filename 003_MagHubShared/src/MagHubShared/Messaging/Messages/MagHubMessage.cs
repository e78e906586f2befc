using System;
using MessagePack;

namespace MagHubShared.Messaging.Messages
{
    /// <summary>
    /// A hub message whose contents the receiving client handles on a worker, away from its read
    /// loop: the client gives each one the handler for its contents before passing it on.
    /// </summary>
    public abstract class MagHubMessage
    {
        [IgnoreMember]
        public Action<MagHubMessage> ContentsHandler { get; set; }

        public void HandleMessageContents()
        {
            if (ContentsHandler == null)
                throw new InvalidOperationException($"No handler for the contents of {GetType().Name}");
            ContentsHandler(this);
        }
    }
}
