/*
 * Void callback that takes the cloud message arguments as its one parameter.
 */
namespace Events2;

public delegate void CloudConnectMessageHandler(Seldevel.Controller.ICloudConnectMessageArgs args);
