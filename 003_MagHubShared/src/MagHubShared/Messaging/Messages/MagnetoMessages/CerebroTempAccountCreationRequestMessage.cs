namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    /// <summary>
    /// Asks the hub to create a temporary account; answered with its config URL.
    /// </summary>
    public class CerebroTempAccountCreationRequestMessage
    {
        public string MachineID { get; set; }
    }
}
