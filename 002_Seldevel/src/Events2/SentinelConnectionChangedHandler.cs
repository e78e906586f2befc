/*
 * Void callback that receives the sentinel connection change arguments as its one parameter.
 */
using Seldevel.Controller;

namespace Events2
{
    public delegate void SentinelConnectionChangedHandler(ISentinelConnectionChangedArgs e);
}
