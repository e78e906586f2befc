namespace CacheEntries
{
    /// <summary>
    /// A route received from a hub: the hub's object id for it and whether it came from a remote collector.
    /// </summary>
    public partial class RouteEntry
    {
        /// <summary>The id of the hub object this route came from (0 when local).</summary>
        public long ObjectId { get; private set; }

        /// <summary>The route was received from a remote collector rather than traced here.</summary>
        public bool IsFromRemote { get; private set; }

        public void SetObjectId(long objectId)
        {
            ObjectId = objectId;
        }

        public void SetFromRemote(bool fromRemote)
        {
            IsFromRemote = fromRemote;
        }

        /// <summary>Gives the route the id it is known by (a remote route keeps the hub's id, so samples find it).</summary>
        public void AssignRouteId(long routeId)
        {
            Id = routeId;
        }
    }
}
