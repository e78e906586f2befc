namespace Seldevel.Controller
{
    public class SentinelConnectionChangedArgs : ISentinelConnectionChangedArgs
    {
        public bool Connected { get; set; }
    }
}
