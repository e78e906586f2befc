namespace Seldevel.Controller
{
    public class CloudConnectConfigChangedArgs : ICloudConnectConfigChangedArgs
    {
        public bool MagnetoEnabled { get; set; }

        public bool SentinelEnabled { get; set; }
    }
}
