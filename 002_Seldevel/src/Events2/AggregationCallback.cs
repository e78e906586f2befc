/*
 * Void callback that receives the aggregation process state it reports on.
 */
using Seldevel.Controller;

namespace Events2
{
    public delegate void AggregationCallback(IAggregationProcessState e);
}
