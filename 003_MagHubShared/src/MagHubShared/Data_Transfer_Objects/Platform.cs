namespace MagHubShared.Data_Transfer_Objects
{
    /// <summary>
    /// The operating system a client runs on (sent as its number).
    /// </summary>
    public enum Platform
    {
        Unknown = 0,
        Windows = 1,
        Mac = 2,
        Linux = 3
    }
}
