namespace Seldevel.Controller
{
    public class SentinelOfflineNotificationArgs : ISentinelOfflineNotificationArgs
    {
        public long SentinelID { get; set; }

        public long SessionID { get; set; }

        public string Message { get; set; }

        public bool IsConfigured { get; set; }
    }
}
