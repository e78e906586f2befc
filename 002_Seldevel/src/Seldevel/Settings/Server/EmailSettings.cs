using System.Reflection;

namespace Seldevel.Settings.Server
{
    /// <summary>
    /// The mail server alert e-mails are sent through.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class EmailSettings : SettingsBase
    {
        [Setting("")]
        public string SmtpServer { get; set; }

        [Setting(25)]
        public int SmtpPort { get; set; }

        [Setting(false)]
        public bool UseSsl { get; set; }

        [Setting("", private_: true)]
        public string UserName { get; set; }

        [Setting("", private_: true)]
        public string Password { get; set; }

        [Setting("")]
        public string FromAddress { get; set; }
    }
}
