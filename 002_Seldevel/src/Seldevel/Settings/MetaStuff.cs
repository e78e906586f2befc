using System.Reflection;

namespace Seldevel.Settings
{
    /// <summary>
    /// What a settings editor needs: the trait tree (JSON), the settings (MetaSettings JSON) and
    /// the editor's template.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class MetaStuff : IMetaStuff
    {
        public string Traits { get; set; }

        public string Settings { get; set; }

        public string Template { get; set; }
    }
}
