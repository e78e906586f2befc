namespace Seldevel.Controller
{
    public class AgentEnablementChangedArgs : IAgentEnablementChangedArgs
    {
        public bool Enabled { get; set; }
    }
}
