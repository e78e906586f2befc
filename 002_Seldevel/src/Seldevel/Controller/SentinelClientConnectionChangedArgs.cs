namespace Seldevel.Controller
{
    public class SentinelClientConnectionChangedArgs : ISentinelClientConnectionChangedArgs
    {
        public int State { get; set; }
    }
}
