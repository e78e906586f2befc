/*
 * Wraps an object's state as a tree of MetaSetting nodes under Root. Load rebuilds the tree from a
 * source object and Save writes it back to a target. Lookups resolve a dotted path one segment at
 * a time, after the first matching alias prefix has been rewritten. Merge grafts another
 * instance's top-level children onto this Root. Serialize and Deserialize round-trip the whole
 * object through Newtonsoft.Json, and Deserialize then calls Init, which hands this owning
 * instance to the tree. Changes are reported through SettingChangedEvent, which OnChange also
 * exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Xml.Schema;
using System.Dynamic;

namespace MetaUI
{
    [Obfuscation(ApplyToMembers = true)]
    public class MetaSettings
    {
        // Root is a setting with the Name set to the name of the type of the source object.
        // The children of this setting hold the names and values of the properties of the object.
        public MetaSetting Root { get; set; }

        // List of aliases that map path prefixes to shortcut path prefixes when calling
        // get_Item( path )
        public Dictionary<string, string> Aliases = new Dictionary<string, string>();

        public event SettingChangedHandler SettingChangedEvent;

        /// <summary>
        /// Forwards subscriptions to SettingChangedEvent, so handlers added under either name
        /// receive the same FireSettingChanged calls.
        /// </summary>
        public event SettingChangedHandler OnChange
        {
            add { SettingChangedEvent += value; }
            remove { SettingChangedEvent -= value; }
        }

		public MetaSettings()
        {
            Root = new MetaSetting();
        }

		// This constructor loads the properties of the specified object
		public MetaSettings(object source)
        {
            Root = new MetaSetting();
			Load( source );
        }

        public void Load(object source)
        {
            // A null source is ignored and leaves any earlier tree in place.
            if (source != null)
            {
                // Just throw anything away that's there already and load the given source.
                Root.Children = null;
                // Root takes the runtime type's short name: a source of type Foo gives Root.Name
                // "Foo", and the same type drives Root.Load.
                Root.Name = source.GetType().Name;
                Root.Load(source.GetType(), source);
            }
        }

        public void Rename(string name, string newName)
        {

        }

        /// <summary>
        /// With no subscribers this does nothing; otherwise every handler receives the same
        /// setting.
        /// </summary>
        public void FireSettingChanged( MetaSetting setting )
        {
            if (SettingChangedEvent != null)
            {
                SettingChangedEvent( setting );
            }
        }

        /// <summary>
        /// Deserialize calls this after JSON has rebuilt the tree; it passes this instance down
        /// through Root.Init.
        /// </summary>
        public void Init()
        {
            Root.Init( this );
        }

        // Copy property values from this instance to the given target
        public void Save(object target)
        {
            // A tree with no children, for example one never loaded, writes nothing to the target.
            if ( Root.Children != null )
            {
                Root.Save(target);
            }
        }

        // Find a setting by path
        public MetaSetting this[string path] { get { return GetSetting( path ); } }

        public void DeleteAtIndex( string path, int index )
        {
            // An unknown path makes GetSetting return null, so the next line throws; an index
            // outside Children throws from RemoveAt.
            var setting = GetSetting(path);
            setting.Children.RemoveAt(index);
        }

        // Get a setting by path. If relativeTo is null, it will use the root setting, otherwise it should be some child setting.
        public MetaSetting GetSetting(string path, MetaSetting relativeTo = null)
        {
            // If relativeTo is null, we're at the outer path, so check aliases
            if (relativeTo == null)
            {
                // Only the first key that prefixes the path, compared case-insensitively, is
                // applied. If several keys match, enumeration order decides which one is used.
                // Example: key "ui" with value "Display" turns "UI.Width" into "Display.Width".
                foreach (var kv in Aliases)
                {
                    if (path.StartsWith( kv.Key, StringComparison.OrdinalIgnoreCase ))
                    {
                        path = kv.Value + path.Substring(kv.Key.Length);
                        break;
                    }
                }
            }

            MetaSetting retVal = null;

            // Each dot-separated segment is looked up among the children of the previous match.
            // For "A.B" the walk goes Root, A, B and returns B; for "A.X" the missing X ends the
            // walk and null is returned.
            string[] parts = path.Split('.');
            MetaSetting currSetting = ( relativeTo == null ? Root : relativeTo );
            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i];

                currSetting = currSetting.GetSetting(part);

                if (currSetting == null)
                {
                    break;
                }

                // retVal is set only when the last segment resolves, so a partial match never
                // returns an intermediate node.
                if (i == parts.Length - 1)
                {
                    retVal = currSetting;
                }
            }

            return retVal;
        }

        /// <summary>
        /// The other instance's children are added by reference, so both instances then share those
        /// nodes. Names are not checked for duplicates. If other has no children, this instance is
        /// left unchanged.
        /// </summary>
        public void Merge(MetaSettings other)
        {
			if( other.Root == null || other.Root.Children == null )
			{
				return;
			}

			if( Root.Children == null )
			{
				Root.Children = new List<MetaSetting>();
			}

            // Just add the child settings to the main root
			foreach( var child in other.Root.Children )
			{
				Root.Children.Add( child );
			}

        }

        // Serialize to JSON
        public string Serialize(bool formatted)
        {
            // The whole object is written, including Root and Aliases; formatted chooses indented
            // output.
            return Newtonsoft.Json.JsonConvert.SerializeObject( this, formatted ? Formatting.Indented : Formatting.None );
        }

        // Serialize from specified source object to JSON.
        public static string Serialize(object source, bool includeDefaults = true, bool formatted = false)
        {
            // A throwaway instance is built from source only to produce its JSON.
            MetaSettings settings = new MetaSettings(source);
            return settings.Serialize(formatted);
        }

        // Deserialize settings from JSON
        public static MetaSettings Deserialize(string json)
        {
            // A JSON literal of null yields a null result, and the Init call then throws.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<MetaSettings>(json);
            result.Init();
            return result;
        }

    }
}
