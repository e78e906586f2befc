namespace Seldevel.Model
{
    /// <summary>A progress report: how far a job is (0 to 100) and what it is doing.</summary>
    public class ProgressChangedEventArgs : IProgressChangedEventArgs
    {
        public float ProgressPercent { get; set; }

        public string StatusMessage { get; set; }
    }
}
