using System.Reflection;

namespace Seldevel.Settings.Server
{
    /// <summary>
    /// The self-hosted web interface: whether it runs, its port and its sign-in password.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class WebServerSettings : SettingsBase
    {
        [Setting(false)]
        public bool ServerEnabled { get; set; }

        [Setting(7465)]
        public int Port { get; set; }

        [Setting("", private_: true)]
        public string Password { get; set; }
    }
}
