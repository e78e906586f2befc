using System;

namespace MagHubShared.Serialization
{
    public interface ISerializer
    {
        byte[] Pack(object message);

        object Unpack(Type type, byte[] data);
    }
}
