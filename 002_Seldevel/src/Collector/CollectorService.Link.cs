namespace Collector
{
    public partial class CollectorService
    {
        /// <summary>The collector a condition's quality window is tied to while the condition runs.</summary>
        public object AcquireTransientCollectorLink() => this;
    }
}
