/*
 * Void callback that takes the cloud status change arguments as its one parameter.
 */
namespace Events2;

public delegate void CloudConnectEnabledHandler(Seldevel.Controller.ICloudConnectStatusChangedArgs e);
