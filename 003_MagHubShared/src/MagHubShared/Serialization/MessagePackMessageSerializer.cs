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

        static readonly MessagePackSerializerOptions options = MessagePackSerializerOptions.Standard.WithResolver(ContractlessStandardResolver.Instance);

        public byte[] Pack(object message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            return MessagePackSerializer.Serialize(message.GetType(), message, options);
        }

        public object Unpack(Type type, byte[] data)
        {
            return MessagePackSerializer.Deserialize(type, data, options);
        }
    }
}
