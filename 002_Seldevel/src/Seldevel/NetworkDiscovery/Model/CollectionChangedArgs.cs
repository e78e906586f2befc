namespace Seldevel.NetworkDiscovery.Model
{
    /// <summary>A change of the discovered device list: the device, its index in the list and the kind of change.</summary>
    public class CollectionChangedArgs
    {
        public CollectionChangedArgs(CollectionChangeKind changedAction, int viewModelIndex, DiscoveredDevice device)
        {
            ChangedAction = changedAction;
            ViewModelIndex = viewModelIndex;
            Device = device;
        }

        public CollectionChangeKind ChangedAction { get; }

        public int ViewModelIndex { get; }

        /// <summary>A copy of the device as it is after the change.</summary>
        public DiscoveredDevice Device { get; }
    }
}
