namespace Seldevel.Alerts
{
    /// <summary>
    /// Binds an alert to every host whose address falls in an IP mask.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class HostMaskAlertBinding
    {
        public int ID { get; set; }

        public int AlertID { get; set; }

        public Seldevel.Network.IpMaskRule IPMask { get; set; }
    }
}
