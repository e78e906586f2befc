using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxdaRex.Mac
{
    /// <summary>
    /// A JSON file holding several settings sections, one object per section name. Load fills the
    /// sections from the file (a missing file leaves them as they are; a section that can't be
    /// read keeps its values and its error is reported through ParsingExceptionsOccured); Save
    /// writes all of them.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SettingsFile
    {
        public const string DefaultFileName = "PlatformSettings.json";

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        private readonly SerializableSettings[] sections;

        public SettingsFile(string folder, string fileName, SerializableSettings[] sections)
        {
            Path = System.IO.Path.Combine(folder ?? string.Empty, fileName ?? DefaultFileName);
            this.sections = sections ?? new SerializableSettings[0];
        }

        public string Path { get; }

        public event Action<IEnumerable<Exception>> ParsingExceptionsOccured;

        public void Load()
        {
            if (!File.Exists(Path))
            {
                return;
            }
            var errors = new List<Exception>();
            JObject root = null;
            try
            {
                root = JObject.Parse(File.ReadAllText(Path));
            }
            catch (Exception ex) when (ex is JsonException || ex is IOException)
            {
                errors.Add(ex);
            }
            if (root != null)
            {
                foreach (var section in sections)
                {
                    if (section == null || !(root[section.SectionName] is JObject data))
                    {
                        continue;
                    }
                    try
                    {
                        JsonConvert.PopulateObject(data.ToString(), section, JsonSettings);
                    }
                    catch (JsonException ex)
                    {
                        errors.Add(ex);
                    }
                }
            }
            if (errors.Count > 0)
            {
                ParsingExceptionsOccured?.Invoke(errors);
            }
        }

        public void Save()
        {
            var root = new JObject();
            var serializer = JsonSerializer.Create(JsonSettings);
            foreach (var section in sections)
            {
                if (section != null)
                {
                    root[section.SectionName] = JObject.FromObject(section, serializer);
                }
            }
            var directory = System.IO.Path.GetDirectoryName(Path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var temp = Path + ".tmp";
            File.WriteAllText(temp, root.ToString(Formatting.Indented));
            File.Move(temp, Path, true);
        }
    }
}
