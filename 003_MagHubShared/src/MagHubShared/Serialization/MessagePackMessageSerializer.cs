using System;
using MessagePack;
using MessagePack.Resolvers;

namespace MagHubShared.Serialization
{
    /// <summary>
    /// Packs hub messages with MessagePack, contractless: a message's public properties by name,
    /// so message classes need no attributes.
    /// </summary>
    public class MessagePackMessageSerializer : ISerializer
    {
        public static readonly MessagePackMessageSerializer Instance = new MessagePackMessageSerializer();

        static readonly IFormatterResolver resolver = ContractlessStandardResolver.Instance;

        public byte[] Pack(object message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            return MessagePackSerializer.NonGeneric.Serialize(message.GetType(), message, resolver);
        }

        public object Unpack(Type type, byte[] data)
        {
            return MessagePackSerializer.NonGeneric.Deserialize(type, data, resolver);
        }
    }
}
