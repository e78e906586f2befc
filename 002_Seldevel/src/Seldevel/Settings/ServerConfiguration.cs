using System.Reflection;
using Seldevel.Controller;

namespace Seldevel.Settings
{
    /// <summary>
    /// The engine's side of a configuration: the shared part plus how it traces.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class ServerConfiguration : BaseConfiguration
    {
        private CollectorSettings engine = new CollectorSettings();

        public CollectorSettings Engine { get => engine; set => engine = value ?? new CollectorSettings(); }
    }
}
