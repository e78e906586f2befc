/*
 * Void callback that receives the received beta message arguments for display.
 */
using Seldevel.Controller;

namespace Events2;

public delegate void MagHubMessageNeedsDisplayedHandler(IMaghubBetaMessageReceivedArgs args);
