/*
 * Describes one node of a settings user interface and lets its subtree be searched and its
 * attributes read. The serialized members (type, setting path, label, hint, validation, name,
 * child list) come from XML or JSON. Parent, Tree, JAttributes and Setting are excluded from both
 * serializers, so loading leaves them unset. Lookups walk the subtree depth-first, starting at
 * this node. Typed attribute reads check a per-node cache first, then JAttributes, and store
 * converted string values back in the cache.
 */
namespace MetaUI
{
    using App.Common;
    using App.Strings;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Dynamic;
    using System.Reflection;
    using System.Xml.Serialization;

    [Obfuscation(ApplyToMembers = true)]
    public class Trait
    {
        private List<Trait> _children;
        private string _name;
        [XmlAttribute("Type")]
        public string Type;
        /// <summary>
        /// Serialized under the key Setting in both XML and JSON; SettingName takes its text after
        /// the last dot.
        /// </summary>
        [JsonProperty(PropertyName="Setting"), XmlAttribute("Setting")]
        public string SettingPath;
        [XmlAttribute("Label"), DefaultValue((string) null)]
        public string Label;
        private ExpandoObject _extras;
        [XmlAttribute("Hint"), DefaultValue((string) null)]
        public string Hint;
        [XmlAttribute("Validation")]
        public string Validation;
        [XmlAttribute("Attributes"), DefaultValue((string) null)]
        public ExpandoObject Attributes;
        private string _content;
        [XmlIgnore, JsonIgnore]
        private string _settingName;
        /// <summary>
        /// Each child is read and written as a repeated Trait element or JSON Trait array; this
        /// setter does not set the children's Parent, only AddChild does.
        /// </summary>
        [JsonProperty(PropertyName="Trait"), XmlElement("Trait")]
        public List<Trait> Children
        {
            get => 
                this._children;
            set => 
                this._children = value;
        }
        [XmlAttribute("Name"), DefaultValue((string) null)]
        public string Name
        {
            get => 
                this._name;
            set => 
                this._name = value;
        }
        [XmlIgnore, JsonIgnore]
        public Trait Parent;
        [XmlIgnore, JsonIgnore]
        public TraitTree Tree;
        [XmlIgnore]
        public ExpandoObject Extras
        {
            get => 
                this._extras;
            set => 
                this._extras = value;
        }
        public string Content
        {
            get => 
                this._content;
            set => 
                this._content = value;
        }
        [XmlIgnore, JsonIgnore]
        public string SettingName
        {
            // Computed on first read and cached in _settingName, for example
            // "Display.Screen.Width" gives "Width", a path with no dot is returned whole, and a
            // null or empty path gives an empty string.
            get
            {
                if (this._settingName == null)
                {
                    if (string.IsNullOrEmpty(this.SettingPath))
                    {
                        this._settingName = string.Empty;
                    }
                    else
                    {
                        int index = this.SettingPath.LastIndexOf('.');
                        if (index >= 0)
                        {
                            this._settingName = this.SettingPath.Substring(index + 1);
                        }
                        else
                        {
                            this._settingName = this.SettingPath;
                        }
                    }
                }
                return this._settingName;
            }
        }
        [XmlIgnore, JsonIgnore]
        public JObject JAttributes;
        [XmlIgnore, JsonIgnore]
        public MetaSetting Setting;
        /// <summary>
        /// Per-node attribute cache, never serialized; GetAttribute reads it before JAttributes and
        /// writes converted values back into it.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        private Dictionary<string, object> _attrMap = new Dictionary<string, object>();

        /// <summary>
        /// Tries a setting-path match over the whole subtree first, and falls back to a name match
        /// only when no path matches; if neither finds a node it throws, with a string-table prefix
        /// followed by the key.
        /// </summary>
        public Trait this[string setting]
        {
            get
            {
                Trait bySetting = this.GetBySetting(setting);
                if (bySetting == null)
                {
                    bySetting = this.GetByName(setting);
                }
                if (bySetting == null)
                {
                    throw new MissingSettingException(StringTable.GetString28() + setting);
                }
                return bySetting;
            }
        }

        /// <summary>
        /// Pre-order depth-first search that returns the first match, checking this node before its
        /// children; a node with a null SettingPath is skipped, but its children are still
        /// searched.
        /// </summary>
        public Trait GetBySetting(string path)
        {
            if (this.SettingPath != null)
            {
                // A path matches on the full path, the last segment or any suffix, so "a.b.c"
                // matches "a.b.c", "c" and "b.c".
                if ((this.SettingPath == path) || (this.SettingName == path) || this.SettingPath.EndsWith(path))
                {
                    return this;
                }
            }
            if (this.Children != null)
            {
                foreach (Trait trait in this.Children)
                {
                    Trait trait2 = trait.GetBySetting(path);
                    if (trait2 != null)
                    {
                        return trait2;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same pre-order search as GetBySetting, using ordinal string equality; passing null
        /// returns the first node whose Name is null.
        /// </summary>
        public Trait GetByName(string name)
        {
            if (this.Name == name)
            {
                return this;
            }
            if (this.Children != null)
            {
                foreach (Trait trait in this.Children)
                {
                    Trait trait2 = trait.GetByName(name);
                    if (trait2 != null)
                    {
                        return trait2;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the child list lazily and does not add the same instance twice, because Trait
        /// keeps reference equality.
        /// </summary>
        public void AddChild(Trait child)
        {
            if (this.Children == null)
            {
                this.Children = new List<Trait>();
            }
            if (!this.Children.Contains(child))
            {
                this.Children.Add(child);
            }
            // Runs even when the child was already listed, so Parent always ends up pointing at
            // this node.
            child.Parent = this;
        }

        /// <summary>
        /// Starts from a fixed string-table text, then appends Name and Label, each wrapped in its
        /// own string-table delimiters, and skips either one when it is null or empty.
        /// </summary>
        public virtual string GetDisplayName()
        {
            string str = StringTable.GetString10();
            if (!string.IsNullOrEmpty(this.Name))
            {
                str = str + StringTable.GetString29() + this.Name + StringTable.GetString30();
            }
            if (!string.IsNullOrEmpty(this.Label))
            {
                str = str + StringTable.GetString31() + this.Label + StringTable.GetString32();
            }
            return str;
        }

        public string DisplayName =>
            this.GetDisplayName();

        /// <summary>
        /// Stores the key exactly as given. GetAttribute upper-cases its key, so only upper-case
        /// keys set here are found by it.
        /// </summary>
        public virtual void SetAttribute(string name, object value)
        {
            this._attrMap[name] = value;
        }

        /// <summary>
        /// With T as object, no conversion branch applies, so the stored or JSON value is returned
        /// as it is.
        /// </summary>
        public virtual object GetAttribute(string name) => 
            this.GetAttribute<object>(name);

        public T GetAttribute<T>(string name)
        {
            // JObject keys are case-sensitive, so JAttributes entries are found only under
            // upper-case names.
            name = name.ToUpper();
            object obj2 = null;
            if (!this._attrMap.TryGetValue(name, out obj2) && (this.JAttributes != null))
            {
                obj2 = this.JAttributes.Value<T>(name);
            }
            // A missing key, or a null with no JSON fallback, gives default(T), for example 0 for
            // int.
            if (obj2 == null)
            {
                return default(T);
            }
            if (typeof(T) != obj2.GetType())
            {
                Type type = typeof(T);
                // Only string values are converted, to float, int, bool, DateTime or TimeSpan. For
                // example, after SetAttribute("WIDTH", "12"), GetAttribute<int>("width") parses 12
                // and caches it, so the next read needs no parse.
                if (obj2 is string)
                {
                    if (type == typeof(float))
                    {
                        float num;
                        if (float.TryParse(obj2.ToString(), out num))
                        {
                            obj2 = num;
                            this.SetAttribute(name, num);
                        }
                    }
                    else if (type == typeof(int))
                    {
                        int num2;
                        if (int.TryParse(obj2.ToString(), out num2))
                        {
                            obj2 = num2;
                            this.SetAttribute(name, num2);
                        }
                    }
                    else if (type == typeof(bool))
                    {
                        bool flag;
                        if (bool.TryParse(obj2.ToString(), out flag))
                        {
                            obj2 = flag;
                            this.SetAttribute(name, flag);
                        }
                    }
                    else if (type == typeof(DateTime))
                    {
                        DateTime time;
                        if (DateTime.TryParse(obj2.ToString(), out time))
                        {
                            obj2 = time;
                            this.SetAttribute(name, time);
                        }
                    }
                    else
                    {
                        TimeSpan span;
                        if ((type == typeof(TimeSpan)) && TimeSpan.TryParse(obj2.ToString(), out span))
                        {
                            obj2 = span;
                            this.SetAttribute(name, span);
                        }
                    }
                }
            }
            // When a parse fails, or a non-string value has another type, the value is left
            // unchanged and this cast throws InvalidCastException.
            return (T) obj2;
        }
    }
}
