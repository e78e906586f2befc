namespace MagHubShared.Messaging.Messages.HubMessages
{
    /// <summary>
    /// The hub asks the client to resolve a sidekick target name to devices.
    /// </summary>
    public class SidekickTargetLookupMessage
    {
        public string SpecialName { get; set; }
    }
}
