namespace Seldevel.Controller
{
    public class AggregationProcessState : IAggregationProcessState
    {
        public bool Started { get; set; }
    }
}
