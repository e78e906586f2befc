/*
 * Void callback that receives the Magneto connection change arguments as its one parameter.
 */
using Seldevel.Controller;

namespace Events2
{
    public delegate void ConnectionChangedCallback(IMagnetoConnectionChangedArgs e);
}
