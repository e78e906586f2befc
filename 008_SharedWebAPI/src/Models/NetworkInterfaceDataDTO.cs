namespace SharedWebAPI.Models
{
    /// <summary>A local network interface a trace can be sent from.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class NetworkInterfaceDataDTO
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }
}
