using System;
using System.Reflection;
using Seldevel.Common;

namespace Seldevel.Settings
{
    /// <summary>
    /// Marks a property as a stored setting. DefaultValue is the value a new instance starts with
    /// (SettingsBase applies it), OS limits the setting to one platform, and Private keeps it out
    /// of what is shown or sent to other parties.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SettingAttribute : Attribute
    {
        public SettingAttribute(object defaultValue = null, ProductOS os = ProductOS.NotSpecified, bool private_ = false)
        {
            DefaultValue = defaultValue;
            OS = os;
            Private = private_;
        }

        public object DefaultValue { get; }

        public ProductOS OS { get; }

        public bool Private { get; }
    }
}
