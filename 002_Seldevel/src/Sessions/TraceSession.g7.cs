namespace Sessions
{
    using Seldevel.Model;

    public partial class TraceSession
    {
        /// <summary>The traced host (the route's target), as device discovery compares it with a found device.</summary>
        public IHost Target => GetTargetHost();
    }
}
