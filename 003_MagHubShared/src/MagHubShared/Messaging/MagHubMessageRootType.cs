namespace MagHubShared.Messaging
{
    /// <summary>
    /// The first byte of a frame: the message family, named after the namespace of its messages
    /// (MagHubShared.Messaging.Messages.{Name}Messages).
    /// </summary>
    public enum MagHubMessageRootType : byte
    {
        Client = 1,
        Hub = 2,
        Magneto = 3,
        Sentinel = 4
    }
}
