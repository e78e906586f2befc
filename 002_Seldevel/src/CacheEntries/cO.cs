namespace CacheEntries
{
    /// <summary>
    /// The machine the program runs on, as IEnvironmentInfo.Machine refers to it ("the instance of
    /// machine defined in Shared"). Nothing reads a member of it.
    /// </summary>
    public sealed class cO
    {
    }
}
