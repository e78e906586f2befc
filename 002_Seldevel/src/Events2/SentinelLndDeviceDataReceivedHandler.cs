/*
 * Void callback that receives the sentinel device data arguments as its one parameter.
 */
namespace Events2;

public delegate void SentinelLndDeviceDataReceivedHandler(Seldevel.Controller.ISentinelLndDeviceDataArgs e);
