/*
 * Void callback that takes the cloud configuration change arguments as its one parameter.
 */
using Seldevel.Controller;

namespace Events2;

public delegate void CloudConnectConfigChangedEventHandler(ICloudConnectConfigChangedArgs e);
