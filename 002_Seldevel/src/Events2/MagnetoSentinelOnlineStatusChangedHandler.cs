/*
 * Void callback that receives the Magneto sentinel online status change arguments.
 */
using Seldevel.Controller;

namespace Events2
{
    public delegate void MagnetoSentinelOnlineStatusChangedHandler(IMagnetoSentinelOnlineStatusChangedArgs e);
}
