/*
 * Void callback that takes the cloud account update arguments as its one parameter.
 */
using Seldevel.Controller;

namespace Events2;

public delegate void CloudConnectAccountUpdatedHandler(ICloudConnectAccountUpdatedDelegateArgs args);
