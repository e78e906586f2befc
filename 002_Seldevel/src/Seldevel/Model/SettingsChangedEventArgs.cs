namespace Seldevel.Model
{
    /// <summary>Settings changed: for one collector (and its configuration) or, both empty, for the server.</summary>
    public class SettingsChangedEventArgs : ISettingsChangedEventArgs
    {
        public string CollectorID { get; set; }

        public string ConfigID { get; set; }
    }
}
