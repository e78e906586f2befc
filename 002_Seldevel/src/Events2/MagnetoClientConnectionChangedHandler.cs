/*
 * Void callback that receives the Magneto client connection change arguments.
 */
using Seldevel.Controller;

namespace Events2
{
    public delegate void MagnetoClientConnectionChangedHandler(IMagnetoClientConnectionChangedArgs e);
}
