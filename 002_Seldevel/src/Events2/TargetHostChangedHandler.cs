/*
 * Void callback that receives the target host change arguments as its one parameter.
 */
using Seldevel.Controller;

namespace Events2
{
    public delegate void TargetHostChangedHandler(ITargetHostChangedArgs args);
}
