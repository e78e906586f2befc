namespace Collector
{
    /// <summary>
    /// The store's row id of a host, and what a host learned from a hub (Magneto/Sentinel) carries: the hub's object id for it and the host id it
    /// has on the remote collector it is linked to (0 when not linked).
    /// </summary>
    public partial class HostEntry
    {
        private int linkedId;

        /// <summary>The row id the host has in the store it was loaded from (0 when none); hop rows refer to it.</summary>
        public long DbId { get; private set; }

        public void SetDbId(long dbId)
        {
            DbId = dbId;
        }

        /// <summary>The id of the hub object this host came from (0 when local).</summary>
        public long ObjectId { get; private set; }

        public void SetObjectId(long objectId)
        {
            ObjectId = objectId;
        }

        /// <summary>The host id on the remote collector this host is linked to (0 when not linked).</summary>
        public int LinkedId()
        {
            return linkedId;
        }

        public void SetLinkedId(int hostId)
        {
            linkedId = hostId;
        }
    }
}
