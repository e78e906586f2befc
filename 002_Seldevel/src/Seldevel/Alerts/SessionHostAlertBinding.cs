namespace Seldevel.Alerts
{
    public class SessionHostAlertBinding
    {
        public int ID { get; set; }

        public int AlertID { get; set; }

        public string SessionID { get; set; }

        public int HostID { get; set; }
    }
}
