namespace Collector
{
    public partial class CollectorService
    {
        /// <summary>The session's database id: the number under which the hub's messages (deleted, sync state) name the session.</summary>
        public long SessionDbId() => this.dbId;
    }
}
