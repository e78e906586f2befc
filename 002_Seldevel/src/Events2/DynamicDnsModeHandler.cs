/*
 * Void callback that receives the session dynamic DNS mode change arguments.
 */
using Seldevel.Controller;

namespace Events2;

public delegate void DynamicDnsModeHandler(ISessionDynamicDnsModeChangedEventArgs args);
