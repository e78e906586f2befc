/*
 * Mirrors an object graph as a tree of named settings using reflection, holds each leaf as a typed
 * value converted from text, and writes the tree back into objects. Load walks an object's
 * writable public properties, list items or ExpandoObject members and creates one child per
 * member. For complex values it records the runtime type's assembly-qualified name so that Save
 * can later create missing objects with Activator. Save goes the other way: it matches children to
 * properties or dictionary keys by name and converts each value to the property's type. SetValue
 * converts incoming values according to ValueType and raises change notifications on the setting,
 * each ancestor and the owning MetaSettings tree. During JSON deserialization, Value assignments
 * are held back until OnDeserialized, after the Type member has been read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Xml.Linq;
using App.Common;
using Seldevel.Utils;

namespace MetaUI
{
    /// <summary>
    /// MetaSetting is the unit of settings. It can be a group or contain a value. Hierarchically arranged with children.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [JsonObject(MemberSerialization.OptIn)]
    public class MetaSetting
    {
        /// <summary>
        /// Besides naming the setting, this is the key matched against property names and
        /// ExpandoObject keys in Save and SetValueAndPersist, and the segment used to build Path.
        /// </summary>
        private string name;
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get => this.name; set => this.name = value; }

        /// <summary>
        /// Text of the converted value, kept in step by every SetValue that is not deferred, and
        /// empty for a null value. Init uses it to rebuild a missing value.
        /// </summary>
        private string valueStr;
        public string ValueStr { get => this.valueStr; private set => this.valueStr = value; }

        /// <summary>
        /// Selects the conversion branch in StringToValueType. It must be set before a value is
        /// assigned for that value to be converted to the right CLR type.
        /// </summary>
        private MetaSettingType valueType;
        [JsonProperty("Type", NullValueHandling = NullValueHandling.Ignore)]
        public MetaSettingType ValueType { get => this.valueType; set => this.valueType = value; }

        private string complexType; // AssemblyQualifiedName for value/children_object creation
        [JsonProperty("ComplexType", NullValueHandling = NullValueHandling.Ignore)]
        public string ComplexType { get => this.complexType; set => this.complexType = value; }

        /// <summary>
        /// Null means the setting has no members. Save writes null into a complex property whose
        /// child has no Children.
        /// </summary>
        private List<MetaSetting> children;
        [JsonProperty("Children", NullValueHandling = NullValueHandling.Ignore)]
        public List<MetaSetting> Children { get => this.children; set => this.children = value; }

        /// <summary>
        /// CLR type derived from ValueType by SetValueTypeType. None clears it.
        /// </summary>
        private Type ValueTypeType;

        /// <summary>
        /// Owning tree, assigned by Init and by AddChild through Init. FireSettingChanged reports
        /// every change to it.
        /// </summary>
        private MetaSettings tree;
        public MetaSettings Tree { get => this.tree; set => this.tree = value; }

        /// <summary>
        /// Converted value. Copy and Save read and write it directly to skip SetValue's conversion
        /// and events.
        /// </summary>
        private object _value;
        /// <summary>
        /// The high Order places Value after the members that have no Order in serialized output.
        /// </summary>
        [JsonProperty("Value", NullValueHandling = NullValueHandling.Ignore, Order = 100)]
        public object Value
        {
            // Returns the stored value as is. Assignment goes through SetValue, so it converts and
            // may fire OnChange.
            get => GetValue();

            set => SetValue(value);
        }

        /// <summary>
        /// Not serialized. Init restores it on every child, so a tree read from JSON has parent
        /// links only after Init runs.
        /// </summary>
        private MetaSetting parent;
        public MetaSetting Parent { get => this.parent; set => this.parent = value; }

        /// <summary>
        /// For complex settings, the object they were loaded from. For primitive leaves, the
        /// parent's object, whose property of the same name holds the value. SetValueAndPersist and
        /// Copy write through it.
        /// </summary>
        private object backingObject;
        public object BackingObject { get => this.backingObject; set => this.backingObject = value; }

        /// <summary>
        /// Called with the setting it is attached to. It fires both for this setting's own changes
        /// and for any descendant's changes.
        /// </summary>
        private SettingChangedHandler onChange;
        public event SettingChangedHandler OnChange { add => this.onChange += value; remove => this.onChange -= value; }

        /// <summary>
        /// True between OnDeserializing and OnDeserialized. While it is set, SetValue only stores
        /// the raw value in deserializingValue.
        /// </summary>
        private bool deserializing = false;
        private object deserializingValue;

        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            this.deserializing = true;
        }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            this.deserializing = false;
            // Replays the held value through SetValue now that ValueType has been read, so JSON
            // text or numbers become the declared type. Like any change, this can fire OnChange.
            Value = this.deserializingValue;
        }

        // handy array indexer
        public MetaSetting this[string setting] => GetSetting(setting);

        // recursive search method that, when matched will perform action on that setting
        public MetaSetting GetSetting(string name)
        {
            // A setting matches on its bare name or its full dotted Path. The search is
            // depth-first pre-order, so among duplicate names the first one reached wins.
            if (this.name == name || this.Path == name)
            {
                return this;
            }

            // Hack - since root can contain multiple settings of the same type we support
            // having a very specific naming convention to index one of the children.  For
            // example, looking up "Setting[2]" will return whatever sibling Setting is at
            // index 2.
            if (this.name != null && name.StartsWith(this.name)
                && Parent != null && Parent.ValueType == MetaSettingType.List)
            {
                // Example: for "Setting[2]", start is 7 and end is 9, so s is "2". This setting is
                // returned only if it sits at index 2 among its parent's children.
                int start = name.LastIndexOf('[');
                int end = name.IndexOf(']');

                if (start >= 0 && end >= 0)
                {
                    string s = name.Substring(start+1, end - start - 1);
                    int n = 0;
                    if (int.TryParse(s, out n))
                    {
                        int i = Parent.Children.IndexOf(this);
                        if (i == n)
                        {
                            return this;
                        }
                    }
                }
            }
            // and this same search if itself is a list
            else if (this.name != null && name.StartsWith(this.name) && ValueType == MetaSettingType.List)
            {
                // A list setting resolves "Items[1]" to its own Children[1]. The Count check stops
                // indexes past the end from throwing.
                int start = name.LastIndexOf('[');
                int end = name.IndexOf(']');

                if (start >= 0 && end >= 0)
                {
                    string s = name.Substring(start + 1, end - start - 1);
                    int n = 0;
                    if (int.TryParse(s, out n))
                    {
                        if (Children.Count > n)
                        {
                            return Children[n];
                        }
                    }
                }
            }

            // Otherwise the search descends into children in order and returns the first non-null
            // result.
            if (Children != null)
            {
                foreach (MetaSetting child in Children)
                {
                    MetaSetting setting = child.GetSetting(name);
                    if (setting != null)
                    {
                        return setting;
                    }
                }
            }

            // Null when nothing in this subtree matches.
            return null;
        }

        /// <summary>
        /// Dotted path, cached on first read. Later reads return the cached text.
        /// </summary>
        private string _path = null;
        public string Path
        {
            get
            {
                // Built from the parent's path plus this name. Example: a root "A", a child "B"
                // and a grandchild "C" give "A.B.C". A root with no parent gets just its Name.
                if (string.IsNullOrEmpty(this._path))
                {
                    if (Parent != null)
                    {
                        this._path += Parent.Path;
                    }
                    if (string.IsNullOrEmpty(this._path))
                    {
                        this._path = this.Name;
                    }
                    else
                    {
                        this._path = this._path + "." + this.Name;
                    }
                }
                return this._path;
            }
        }

        // Copy all settings, optionally using the existing parent's object heirarchy
        public MetaSetting Copy(MetaSetting parent, bool useBackingObject = false)
        {
            // ValueType is assigned before SetValue so that the copied value is converted with the
            // source's type and not with the new setting's default.
            var copy = new MetaSetting();
            copy.Name = this.Name;
            copy.ValueType = this.ValueType;
            copy.SetValue(this.Value);
            copy.ComplexType = this.ComplexType;

            // Using the parent's object, copy its children (deeply)
            if (this.BackingObject != null && useBackingObject)
            {
                if (parent.BackingObject != null)
                {
                    var parentProperty = parent.BackingObject.GetType().GetProperty(copy.Name);
                    if (parentProperty != null)
                    {
                        if (IsPrimitive(parentProperty.PropertyType))
                        {
                            copy.BackingObject = this.Parent.BackingObject;
                            copy._value = parentProperty.GetValue(parent.BackingObject);
                        }
                        else
                        {
                            copy.BackingObject = parentProperty.GetValue(parent.BackingObject);
                            if (copy.BackingObject == null)
                            {
                                copy.BackingObject = Activator.CreateInstance(this.BackingObject.GetType());
                                parentProperty.SetValue(parent.BackingObject, copy.BackingObject);
                            } 
                        }
                    }
                }
                // Fallback when the parent had no object or no matching property: a detached new
                // instance of the same type as the source's backing object.
                if (copy.BackingObject == null)
                {
                    copy.BackingObject = Activator.CreateInstance(this.BackingObject.GetType());
                }
            }

            // Children are copied after the copy has its backing object, so their own Copy calls
            // can find properties on it. Each child Copy attaches itself to this copy through
            // AddChild.
            if (Children != null)
            {
                foreach (var child in this.Children)
                {
                    child.Copy(copy, useBackingObject);
                }
            }

            // Attaching happens last. AddChild runs Init with the parent's Tree, which links and
            // initializes the whole copied subtree in one pass.
            if (parent != null)
            {
                copy.Parent = parent;
                parent.AddChild(copy);
            }

            return copy;
        }

        /// <summary>
        /// Creates the child list on first use, links the child, then runs Init so the child's
        /// subtree takes this setting's Tree and rebuilds values from ValueStr.
        /// </summary>
        public void AddChild(MetaSetting setting)
        {
            if (this.Children == null)
            {
                this.Children = new List<MetaSetting>();
            }
            setting.Parent = this;
            this.Children.Add(setting);

            setting.Init(this.Tree);
        }

        /// <summary>
        /// Merges newSetting into the direct children by Name. Only the first child with that name
        /// is considered.
        /// </summary>
        public void AddWithChildren(MetaSetting newSetting, bool overwrite)
        {
            MetaSetting exists = null;
            if (this.Children != null)
            {
                foreach (var child in this.Children)
                {
                    if (child.Name == newSetting.Name)
                    {
                        exists = child;
                        break;
                    }
                }
            }

            // A similiar setting to the one we're adding already exists
            if (exists != null)
            {
                // In this case overwrite the existing
                if (overwrite)
                {
                    // When overwriting, the old child is removed and the new one is appended at
                    // the end, so sibling order changes.
                    this.Children.Remove(exists);
                    this.AddChild(newSetting);
                }
                // In this case, recursive add its children on to the similiar
                else if (newSetting.Children != null)
                {
                    // Without overwrite, the existing child and its value are kept and only
                    // newSetting's children are merged into it by name. A newSetting without
                    // children adds nothing.
                    foreach (var child in newSetting.Children)
                    {
                        exists.AddWithChildren(child, overwrite);
                    }
                }
            }
            else
            {
                this.AddChild(newSetting);
            }
        }

        /// <summary>
        /// Both conditions are required: a generic IList such as List&lt;T&gt;. Arrays are not
        /// generic types, so Load and Save treat them as ordinary complex objects.
        /// </summary>
        private static bool IsList(Type type, object value)
        {
            return type.GetTypeInfo().IsGenericType && value is IList;
        }

        /// <summary>
        /// Types listed here, enums included, are stored as single leaf values. Every other type is
        /// expanded into children.
        /// </summary>
        private static bool IsPrimitive(Type type)
        {
            return type.GetTypeInfo().IsPrimitive || type == typeof(decimal) || type == typeof(string) || type == typeof(TimeSpan)
                || type == typeof(DateTime) || type == typeof(Guid) || type.GetTypeInfo().IsEnum;
        }

        // Load a value into this setting, recursive, with control over some specifics of .NET type specifications
        // Originally this would prefer the type passed in, but i found i needed to prefer the value over that exact type (since sometimes its 
        // not possible without reflection to get the actual type.  In cases where we can't or don't want to get the actualtype, just pass
        // the value as null.  For example, pass null values deep inside collections to avoid creating values.
        public void Load(Type type, object value)
        {
            // The runtime type of a non-null value replaces the declared type, so a property
            // declared as a base type loads the derived type's members.
            if (value != null && value != null)
            {
                type = value.GetType();
            }

            // A primitive leaf binds to its parent's object, so Parent must already be set.
            // SetType runs before SetValue so conversion uses the right ValueType. Example: an int
            // 5 gives ValueType Int32, then SetValue turns the text "5" into 5.
            if (IsPrimitive(type))
            {
                this.BackingObject = this.Parent.BackingObject;
                this.SetType(type);
                this.SetValue(value);
                return;
            }

            // A null complex value leaves the setting with no children and no ComplexType.
            if (value == null)
            {
                return;
            }

            this.BackingObject = value;

            // Complex setting type, fill its children with members
            this.Children = new List<MetaSetting>();
            // Recorded so that Save can create a new instance with Type.GetType and Activator when
            // the target lacks one.
            this.ComplexType = type.AssemblyQualifiedName;

            // Its actually a list, a special case
            if (IsList(type, value))
            {
                // Each non-null item becomes a child named after its runtime type name, so
                // siblings often share a name, which the indexed lookup in GetSetting handles.
                // Null items are skipped, so child indexes can drift from list indexes.
                this.ValueType = MetaSettingType.List;
                var list = (IEnumerable)value;
                IEnumerator enumerator = list.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var listItem = enumerator.Current; // avoid creating new objects here
                    if (listItem != null)
                    {
                        var child = new MetaSetting();
                        child.Name = listItem.GetType().Name;
                        child.Parent = this;
                        child.Load(listItem.GetType(), listItem);
                        this.Children.Add(child);
                    }
                }
            }
            else if (type == typeof(ExpandoObject))       // handle special case of expando which uses dictionaries
            {
                // ExpandoObject enumerates as key/value pairs, and each key becomes a child. A
                // null member still gets a child, but with no type or value.
                var edit = (IEnumerable<KeyValuePair<string, object>>)value;
                foreach (var member in edit)
                {
                    var obj = member.Value;
                    var child = new MetaSetting();
                    child.Name = member.Key;
                    child.Parent = this;
                    if (obj != null)
                    {
                        child.Load(obj.GetType(), obj);
                    }

                    this.Children.Add(child);
                }
            }
            else                                           // otherwise we're dealing with a regular complex object
            {
                // Enumerations are a special 
                if (value is Enumeration)
                {
                    // SetValue runs before SetType, so it converts using the ValueType the setting
                    // already had. Save's Enumeration branch accepts either an int or text.
                    // ComplexType and the empty Children list set above stay on the setting.
                    this.SetValue((value as Enumeration).Value);
                    this.SetType(typeof(int));
                    this.BackingObject = value;
                    return;
                }

                // Without the attribute, inclusion is OptOut: every writable public instance
                // property is taken unless it is marked MetaSettingIgnore. Any other inclusion
                // takes only properties marked MetaSettingSerialize and does not consult the
                // ignore attribute.
                var settingoption = type.GetTypeInfo().GetCustomAttribute<MetaSettingOptionAttribute>();
                var inclusion = settingoption?.MemberInclusion ?? MemberInclusion.OptOut;
                var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

                foreach (var prop in properties)
                {
                    // Read-only properties are skipped, since Save writes each member back through
                    // its setter.
                    if (prop.CanWrite)
                    {
                        var bySerialize = inclusion != MemberInclusion.OptOut ? prop.GetCustomAttributes<MetaSettingSerializeAttribute>(true).Count() > 0 : true;
                        var byIgnore = inclusion == MemberInclusion.OptOut ? prop.GetCustomAttributes<MetaSettingIgnoreAttribute>(true).Count() > 0 : false;

                        if (bySerialize && byIgnore == false)
                        {
                            var child = new MetaSetting();
                            child.Name = prop.Name;
                            child.Parent = this;
                            // The declared type is passed, but Load replaces it with the runtime
                            // type whenever the value is not null.
                            var childValue = prop.GetValue(value);
                            child.Load(prop.PropertyType, childValue);
                            this.Children.Add(child);
                        }
                    }
                }
            }
        }

        // recursively save this setting tree into the provided heirarchical set of backing objects.
        public void Save(object target)
        {
            // Any failure is wrapped once with this setting's name and path. A
            // SettingsApplicationException thrown by a nested Save passes through unchanged, so
            // the message names the deepest failing setting.
            try
            {
                // A null target writes nothing.
                if (target == null)
                {
                    return;
                }
                var type = target.GetType();

                // Of any of the children are a list we need to specially handle the various list collection types
                if (IsList(type, target))
                {
                    // The element type is read from the list's indexer property, named Item.
                    var listType = type.GetProperty("Item").PropertyType;
                    var targetList = (IList)target;

                    // A list setting with no children empties the target list.
                    if (Children == null)
                    {
                        targetList.Clear();
                    }

                    if (Children != null)
                    {
                        // Remove target items
                        while (targetList.Count > this.Children.Count)
                        {
                            targetList.RemoveAt(targetList.Count - 1);
                        }

                        // Copy values of all children over
                        for (var i = 0; i < this.Children.Count; i++)
                        {
                            var child = this.Children[i];
                            // A primitive element is overwritten at index i, or appended when the
                            // list is shorter.
                            if (IsPrimitive(listType))
                            {
                                var primitiveValue = child.GetValue();
                                if (targetList.Count <= i)
                                {
                                    targetList.Add(primitiveValue);
                                }
                                else
                                {
                                    targetList[i] = primitiveValue;
                                }
                            }
                            else if (child.BackingObject != null)
                            {
                                // The child's own backing object is refreshed from its subtree,
                                // then placed at index i, replacing whatever object was there.
                                child.Save(child.BackingObject);
                                var childValue = child.BackingObject;
                                if (targetList.Count <= i)
                                {
                                    targetList.Add(childValue);
                                }
                                else
                                {
                                    targetList[i] = childValue;
                                }
                            }
                            else
                            {
                                // With no backing object, the existing element is reused only if
                                // its exact type matches ComplexType. Otherwise a new instance is
                                // created and written at i or appended. That new instance is then
                                // filled recursively.
                                var childType = Type.GetType(child.ComplexType);
                                object newObject;
                                // Add items the list needs, altering its type if needed
                                if (targetList.Count <= i)
                                {
                                    newObject = Activator.CreateInstance(childType);
                                    targetList.Add(newObject);
                                }
                                else if (targetList[i].GetType() == childType)
                                {
                                    newObject = targetList[i];
                                }
                                else
                                {
                                    targetList[i] = newObject = Activator.CreateInstance(childType);
                                }

                                child.Save(newObject);
                            }
                        }
                    }
                }
                // Otherwise write all values and recursive the children
                else
                {
                    // Each child is matched to a public property by name. Children without a
                    // matching property write nothing through this path.
                    var properties = type.GetProperties();

                    var isExpando = type == typeof(ExpandoObject);

                    foreach (var child in this.Children)
                    {
                        if (isExpando)
                        {
                            // For ExpandoObject targets, a primitive raw value is stored under the
                            // child's name, a child without children stores null, and a complex
                            // child fills the existing entry or a new instance of ComplexType.
                            var d = target as IDictionary<String, object>;
                            if (child._value != null && IsPrimitive(child._value.GetType()))
                            {
                                d[child.Name] = child._value;
                            }
                            else
                            {
                                if (child.Children == null)
                                {
                                    d[child.Name] = null;
                                } 
                                else
                                {
                                    object data = null;
                                    d.TryGetValue(child.Name, out data);
                                    if (data == null)
                                    {
                                        var dataType = Type.GetType(child.ComplexType);
                                        data = Activator.CreateInstance(dataType);
                                    }
                                    child.Save(data);
                                }
                            }
                        }

                        var property = properties.FirstOrDefault(p => p.Name == child.Name);
                        if (property != null)
                        {
                            // Primitive types just write values into 
                            if (IsPrimitive(property.PropertyType))
                            {
                                // Handle these strange string->value conversions
                                if (child.Value is string && property.PropertyType.Name != "String")
                                {
                                    child.SetValue(child._value);
                                }
                                // Int32 and Byte properties get the value through Convert before
                                // it is assigned, so a long 7 becomes an int 7. Convert throws on
                                // overflow, and the catch below wraps that.
                                if (property.PropertyType.Name == "Int32")
                                {
                                    child.Value = Convert.ToInt32(child.Value);
                                }
                                else if (property.PropertyType.Name == "Byte")
                                {
                                    child.Value = Convert.ToByte(child.Value);
                                }
                                else if (property.PropertyType.Name == "TimeSpan" && child.Value is string)
                                {
                                    // TimeSpan text is parsed with the default format, falling
                                    // back to TimeSpan.Zero when the parse fails.
                                    child.SetValueFromString(child.Value as string);
                                }
                                else if (property.PropertyType.IsEnum)
                                {
                                    // Enum properties are rebuilt from the stored number with
                                    // Enum.ToObject.
                                    child.Value = Enum.ToObject(property.PropertyType, child.Value);
                                }
                                // PropertyInfo.SetValue throws if the value does not fit the
                                // property type. The catch below wraps that with this setting's
                                // path.
                                property.SetValue(target, child.Value);
                            }
                            // Enumerations need their integer values converted and ubilt back into these classes
                            else if (property.PropertyType.GetTypeInfo().IsSubclassOf(typeof(Enumeration)))
                            {
                                // Enumeration properties are rebuilt by calling a FromValue method
                                // found by reflection with an int. Stored text is parsed with
                                // int.TryParse, which falls back to 0.
                                var fromValue = property.PropertyType.GetMethod("FromValue");
                                if (fromValue == null)
                                {
                                    throw new Exception("MUST provide FromValue method for enumerations, missing for: " + property.PropertyType.Name);
                                }
                                var value = 0;
                                if (child.Value is string)
                                    int.TryParse((string)child.Value, out value);
                                else
                                    value = (int)child.Value;

                                var obj = fromValue.Invoke(property.PropertyType, new object[1] { value });

                                property.SetValue(target, obj);
                            }
                            // Otherwise it must be a complex type, recursive it
                            else
                            {
                                // A complex child without children clears the property. Otherwise
                                // the object already in the property is reused, or one is created
                                // from ComplexType when it is null. If neither exists, the
                                // recursive Save receives null and does nothing.
                                if (child.Children == null)
                                {
                                    property.SetValue(target, null);
                                }
                                else
                                {
                                    var value = property.GetValue(target);
                                    if (value == null && !String.IsNullOrEmpty(child.ComplexType))
                                    {
                                        var complexType = Type.GetType(child.ComplexType);
                                        value = Activator.CreateInstance(complexType);
                                        property.SetValue(target, value);
                                    }
                                    child.Save(value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (!(e is SettingsApplicationException))
            {
                // The message carries the original error text, the setting name and its dotted
                // path, with the original exception kept as the inner exception.
                throw new SettingsApplicationException("Unable to save setting: " + e.Message + ", for: " + this.Name + ", at: " + this.Path, e);
            }
        }

        /// <summary>
        /// Maps a CLR type to ValueType, with enums stored as Int32. Types not listed, such as Guid
        /// or char, leave ValueType unchanged. ValueTypeType is refreshed afterwards either way.
        /// </summary>
        public void SetType(Type type)
        {
            if (type == typeof(string))
            {
                ValueType = MetaSettingType.String;
            }
            else if (type == typeof(byte))
            {
                ValueType = MetaSettingType.Byte;
            }
            else if (type == typeof(short))
            {
                ValueType = MetaSettingType.Int16;
            }
            else if (type == typeof(int))
            {
                ValueType = MetaSettingType.Int32;
            }
            else if (type == typeof(long))
            {
                ValueType = MetaSettingType.Int64;
            }
            else if (type == typeof(UInt16))
            {
                ValueType = MetaSettingType.UInt16;
            }
            else if (type == typeof(UInt32))
            {
                ValueType = MetaSettingType.UInt32;
            }
            else if (type == typeof(UInt64))
            {
                ValueType = MetaSettingType.UInt64;
            }
            else if (type.GetTypeInfo().IsEnum)
            {
                ValueType = MetaSettingType.Int32;
            }
            else if (type == typeof(float))
            {
                ValueType = MetaSettingType.Float;
            }
            else if (type == typeof(bool))
            {
                ValueType = MetaSettingType.Bool;
            }
            else if (type == typeof(double))
            {
                ValueType = MetaSettingType.Double;
            }
            else if (type == typeof(decimal))
            {
                ValueType = MetaSettingType.Decimal;
            }
            else if (type == typeof(TimeSpan))
            {
                ValueType = MetaSettingType.Timespan;
            }
            else if (type == typeof(DateTime))
            {
                ValueType = MetaSettingType.DateTime;
            }

            this.SetValueTypeType();
        }

        public void SetValue(object value)
        {
            // During JSON reading the raw value is only held: no conversion, no ValueStr update
            // and no event until OnDeserialized replays it.
            if (this.deserializing)
            {
                deserializingValue = value;
                return;
            }

            var oldValue = this._value;
            // A value of the same runtime type name as the current one is stored as is. Anything
            // else goes through its text form and StringToValueType. Example: with ValueType
            // Double and a current 1.5, assigning the int 2 gives "2" and then 2.0. Null is stored
            // as null.
            if (value != null && this._value != null && value.GetType().Name == this._value.GetType().Name)
            {
                this._value = value;
            }
            else if (value is string)
            {
                this._value = StringToValueType(value as string);
            }
            else if (value != null)
            {
                this._value = StringToValueType(value.ToString());
            }
            else
            {
                this._value = value;
            }

            this.ValueStr = this._value == null ? string.Empty : this._value.ToString();

            // Equals decides whether the value changed. Example: assigning 3 over 3 fires nothing,
            // and null over null fires nothing.
            if (this._value == null ? oldValue != null : !this._value.Equals(oldValue))
            {
                this.FireSettingChanged();
            }
        }

        /// <summary>
        /// Order of notification: this setting's handler, then each ancestor's handler with that
        /// ancestor as argument, up to the root, then the tree with this setting.
        /// </summary>
        public void FireSettingChanged()
        {
            if (this.onChange != null)
            {
                this.onChange(this);
            }
            for (var parent = this.Parent; parent != null; parent = parent.Parent)
            {
                if (parent.onChange != null)
                {
                    parent.onChange(parent);
                }
            }
            if (this.Tree != null)
            {
                this.Tree.FireSettingChanged(this);
            }
        }

        /// <summary>
        /// The setting keeps the converted value, while the raw argument is written to the
        /// same-named property of BackingObject, which is the parent's object for primitive leaves.
        /// That property setter throws if the raw type does not fit.
        /// </summary>
        public void SetValueAndPersist(object value)
        {
            SetValue(value);
            if (this.BackingObject != null)
            {
                var property = BackingObject.GetType().GetProperty(this.Name);
                if (property != null)
                {
                    property.SetValue(this.BackingObject, value);
                }
            }
        }

        /// <summary>
        /// Null gives default(T). Otherwise the stored object is cast directly, so a boxed value
        /// type must be exactly T: a stored int read as long throws InvalidCastException.
        /// </summary>
        public T GetValue<T>()
        {
            if (this._value == null)
            {
                return default(T);
            }
            return (T)this.GetValue(typeof(T));
        }

        public object GetValue()
        {
            return this._value;
        }

        /// <summary>
        /// The type matters only when the value is null. Then value types get their zero instance,
        /// such as 0 for int, and reference types get null.
        /// </summary>
        public object GetValue(Type type)
        {
            if (this.Value != null)
            {
                return this._value;
            }
            return GetDefault(type);
        }

        private static object GetDefault(Type type)
        {
            if (type.GetTypeInfo().IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// Each TryParse leaves its type's default when parsing fails, so "abc" as Int32 gives 0
        /// and an empty string as Bool gives false. ValueTypes with no case here, such as List,
        /// give null.
        /// </summary>
        public object StringToValueType(string value, DisplayFormat format = DisplayFormat.NotSpecified)
        {
            object newValue = null;

            switch (this.ValueType)
            {
                case MetaSettingType.None:
                case MetaSettingType.String:
                    newValue = value;
                    break;
                case MetaSettingType.Timespan:
                    // In milliseconds format, "1500" gives 1.5 seconds. A failed parse leaves
                    // newValue null, unlike the other TimeSpan formats.
                    if (format == DisplayFormat.Milliseconds)
                    {
                        var ms = 0L;
                        if (Int64.TryParse(value, out ms))
                            newValue = TimeSpan.FromMilliseconds((double)ms);
                    }
                    else if (format == DisplayFormat.DisplayTime)
                    {
                        newValue = TimeSpanParser.TimeSpanFromString(value);
                    }
                    else
                    {
                        TimeSpan ts;
                        TimeSpan.TryParse(value, out ts);
                        newValue = ts;
                    }
                    break;
                case MetaSettingType.DateTime:
                    DateTime dateTime;
                    DateTime.TryParse(value, out dateTime);
                    newValue = dateTime;
                    break;
                case MetaSettingType.Double:
                    double d;
                    double.TryParse(value, out d);
                    newValue = d;
                    break;
                case MetaSettingType.Decimal:
                    decimal de;
                    decimal.TryParse(value, out de);
                    newValue = de;
                    break;
                case MetaSettingType.Float:
                    float f;
                    float.TryParse(value, out f);
                    newValue = f;
                    break;
                case MetaSettingType.Byte:
                    byte b;
                    byte.TryParse(value, out b);
                    newValue = b;
                    break;
                case MetaSettingType.Int16:
                    short n16;
                    short.TryParse(value, out n16);
                    newValue = n16;
                    break;
                case MetaSettingType.Int32:
                    int n32;
                    int.TryParse(value, out n32);
                    newValue = n32;
                    break;
                case MetaSettingType.Int64:
                    long l;
                    long.TryParse(value, out l);
                    newValue = l;
                    break;
                case MetaSettingType.UInt16:
                    ushort u16;
                    ushort.TryParse(value, out u16);
                    newValue = u16;
                    break;
                case MetaSettingType.UInt32:
                    uint u32;
                    uint.TryParse(value, out u32);
                    newValue = u32;
                    break;
                case MetaSettingType.UInt64:
                    ulong u64;
                    ulong.TryParse(value, out u64);
                    newValue = u64;
                    break;
                case MetaSettingType.Bool:
                    bool bl;
                    bool.TryParse(value, out bl);
                    newValue = bl;
                    break;
            }

            return newValue;
        }

        /// <summary>
        /// Uses the default format, so TimeSpan text goes through TimeSpan.TryParse.
        /// </summary>
        public void SetValueFromString(string value)
        {
            this.SetValue(this.StringToValueType(value));
        }

        private void SetValueTypeType()
        {
            // ValueTypes without a case hit default and keep the previous ValueTypeType.
            switch (this.ValueType)
            {
                default:
                    break;
                case MetaSettingType.None:
                    this.ValueTypeType = null;
                    break;
                case MetaSettingType.String:
                    this.ValueTypeType = typeof(string);
                    break;
                case MetaSettingType.Timespan:
                    this.ValueTypeType = typeof(TimeSpan);
                    break;
                case MetaSettingType.DateTime:
                    this.ValueTypeType = typeof(DateTime);
                    break;
                case MetaSettingType.Double:
                    this.ValueTypeType = typeof(double);
                    break;
                case MetaSettingType.Decimal:
                    this.ValueTypeType = typeof(decimal);
                    break;
                case MetaSettingType.Float:
                    this.ValueTypeType = typeof(float);
                    break;
                case MetaSettingType.Byte:
                    this.ValueTypeType = typeof(byte);
                    break;
                case MetaSettingType.Int16:
                    this.ValueTypeType = typeof(short);
                    break;
                case MetaSettingType.Int32:
                    this.ValueTypeType = typeof(int);
                    break;
                case MetaSettingType.Int64:
                    this.ValueTypeType = typeof(long);
                    break;
                case MetaSettingType.UInt16:
                    this.ValueTypeType = typeof(ushort);
                    break;
                case MetaSettingType.UInt32:
                    this.ValueTypeType = typeof(uint);
                    break;
                case MetaSettingType.UInt64:
                    this.ValueTypeType = typeof(ulong);
                    break;
                case MetaSettingType.Bool:
                    this.ValueTypeType = typeof(bool);
                    break;
            }
        }

        // Called by the root setting tree after all settings have been added and the tree assembled
        public void Init(MetaSettings tree)
        {
            this.Tree = tree;

            // Only typed settings rebuild a missing value from ValueStr. For example, an Int32
            // setting whose ValueStr is "12" gets 12, and an empty ValueStr gives the parse
            // fallback 0.
            if (this.ValueType != MetaSettingType.None)
            {
                this.SetValueTypeType();
                if (this.Value == null && this.ValueStr != null)
                {
                    this.SetValueFromString(this.ValueStr);
                }
            }

            if (this.Children != null)
            {
                foreach (var child in this.Children)
                {
                    // Parent is restored here because it is not serialized, which also lets a tree
                    // read from JSON build Path and bubble events.
                    child.Parent = this;
                    child.Init(tree);
                }
            }
        }
    }

    /// <summary>
    /// Placed on a class to choose how Load selects its properties. Classes without it behave as
    /// OptOut.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class MetaSettingOptionAttribute : Attribute
    {
        private MemberInclusion inclusionValue;
        public MemberInclusion MemberInclusion { get => this.inclusionValue; private set => this.inclusionValue = value; }

        public MetaSettingOptionAttribute(MemberInclusion inclusion)
        {
            this.MemberInclusion = inclusion;
        }
    }

    /// <summary>
    /// Marks a property for inclusion in Load when its class's MemberInclusion is anything other
    /// than OptOut.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class MetaSettingSerializeAttribute : Attribute
    {

    }

    /// <summary>
    /// Excludes a property from Load under OptOut inclusion. It has no effect under any other
    /// inclusion.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class MetaSettingIgnoreAttribute : Attribute
    {

    }
}
