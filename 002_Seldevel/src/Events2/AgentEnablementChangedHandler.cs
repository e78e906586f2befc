/*
 * Void callback that receives the agent-enablement change arguments as a single parameter.
 */
using Seldevel.Controller;

namespace Events2;

public delegate void AgentEnablementChangedHandler(IAgentEnablementChangedArgs e);
