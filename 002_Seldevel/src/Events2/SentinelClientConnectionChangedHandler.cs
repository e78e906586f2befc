/*
 * Void callback that receives the sentinel client connection change arguments.
 */
using Seldevel.Controller;

namespace Events2;

public delegate void SentinelClientConnectionChangedHandler(ISentinelClientConnectionChangedArgs args);
