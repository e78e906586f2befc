namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// The hub asks the agent to restart its process.
    /// </summary>
    public class RestartAgentProcessRequest
    {
        public string Reason { get; set; }
    }
}
