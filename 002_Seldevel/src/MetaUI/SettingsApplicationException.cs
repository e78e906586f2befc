using System;
using System.Reflection;

namespace MetaUI
{
    /// <summary>
    /// Thrown when a settings tree can't be written back onto its objects.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SettingsApplicationException : Exception
    {
        public SettingsApplicationException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
