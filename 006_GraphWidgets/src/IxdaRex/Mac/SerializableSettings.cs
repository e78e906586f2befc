using System.Reflection;
using Newtonsoft.Json;

namespace IxdaRex.Mac
{
    /// <summary>
    /// One section of a SettingsFile, stored under SectionName as a JSON object of its public
    /// properties.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public abstract class SerializableSettings
    {
        [JsonIgnore]
        public virtual string SectionName => GetType().Name;
    }
}
