namespace MagHubShared.Data_Transfer_Objects
{
    /// <summary>
    /// The role a client takes at the hub: a Magneto (views sessions), a sentinel (runs them),
    /// or both in one process.
    /// </summary>
    public enum MagHubConfigMode
    {
        Unknown,
        Magneto,
        CerebroSentinel,
        IntegratedClient,
        IntegratedBoth
    }
}
