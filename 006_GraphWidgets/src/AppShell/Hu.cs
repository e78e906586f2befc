using Seldevel.Settings;

namespace AppShell
{
    /// <summary>
    /// One entry of the application's list of engine configurations (AppDelegate.ServerList): the
    /// name shown (marked when the configuration is disabled), whether it is online, its ids and the
    /// configuration itself.
    /// </summary>
    public class Hu
    {
        public string Name { get; set; }

        public bool IsOnline { get; set; }

        public string ID { get; set; }

        public string UniqueID { get; set; }

        public IBaseConfiguration Model { get; set; }

        public override string ToString() => Name ?? string.Empty;
    }
}
