/*
 * Exception type with the three usual constructors; message and inner exception are passed
 * straight to Exception.
 */
using System;
using System.Reflection;

namespace MetaUI
{
    [Obfuscation(ApplyToMembers = true)]
    public class MissingSettingException : Exception
    {
        public MissingSettingException()
        {
        }
        public MissingSettingException(string message) : base(message)
        {
        }
        public MissingSettingException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
