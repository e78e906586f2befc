namespace Seldevel.Controller
{
    public class MagnetoConnectionChangedArgs : IMagnetoConnectionChangedArgs
    {
        public bool Connected { get; set; }
    }
}
