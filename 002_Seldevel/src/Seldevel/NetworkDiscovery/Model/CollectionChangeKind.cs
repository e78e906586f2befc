namespace Seldevel.NetworkDiscovery.Model
{
    /// <summary>What happened to the discovered device list: a device was added or an existing one updated.</summary>
    public enum CollectionChangeKind
    {
        Add,
        Update,
    }
}
