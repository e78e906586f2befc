namespace Seldevel.Controller
{
    public class MagnetoSentinelOnlineStatusChangedArgs : IMagnetoSentinelOnlineStatusChangedArgs
    {
        public string SentinelUniqueID { get; set; }

        public bool IsOnline { get; set; }
    }
}
