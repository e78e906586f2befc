using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Seldevel.Settings
{
    /// <summary>
    /// Base of objects whose [Setting] properties are stored. A new instance starts with the
    /// defaults its attributes name; SerializeAsJObject writes those properties as a JSON object
    /// and PopulateFromJObject reads them back.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public abstract class SettingsBase
    {
        protected SettingsBase()
        {
            ApplyDefaults(this);
        }

        public JObject SerializeAsJObject()
        {
            var result = new JObject();
            var serializer = JsonSerializer.CreateDefault();
            foreach (var property in GetSettingProperties(GetType()))
            {
                object value = property.GetValue(this);
                result[property.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer);
            }
            return result;
        }

        /// <summary>
        /// Sets every [Setting] property named in data; properties the data lacks, or whose value
        /// can't be read as the property's type, keep their current value.
        /// </summary>
        public void PopulateFromJObject(JObject data)
        {
            if (data == null)
            {
                return;
            }
            foreach (var property in GetSettingProperties(GetType()))
            {
                var token = data.GetValue(property.Name, StringComparison.OrdinalIgnoreCase);
                if (token == null)
                {
                    continue;
                }
                try
                {
                    property.SetValue(this, token.Type == JTokenType.Null ? null : token.ToObject(property.PropertyType));
                }
                catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is OverflowException)
                {
                }
            }
        }

        public static IEnumerable<PropertyInfo> GetSettingProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                    && p.GetCustomAttribute<SettingAttribute>(true) != null);
        }

        /// <summary>
        /// Gives each [Setting] property of target the default its attribute names, converted to
        /// the property's type. A null default leaves the property as it is.
        /// </summary>
        public static void ApplyDefaults(object target)
        {
            foreach (var property in GetSettingProperties(target.GetType()))
            {
                var attribute = property.GetCustomAttribute<SettingAttribute>(true);
                if (attribute.DefaultValue == null)
                {
                    continue;
                }
                property.SetValue(target, ConvertDefault(attribute.DefaultValue, property.PropertyType));
            }
        }

        public static object ConvertDefault(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target == typeof(TimeSpan))
            {
                // A number is a count of seconds; a string is TimeSpan text.
                return value is string text ? TimeSpan.Parse(text, CultureInfo.InvariantCulture) : TimeSpan.FromSeconds(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            if (target.IsEnum)
            {
                return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value);
            }
            if (value is string s && target != typeof(string))
            {
                return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(s);
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
