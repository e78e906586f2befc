/*
 * Exception that HtmlDocument throws for script parse and runtime errors, carrying the engine's
 * own exception as InnerException.
 */
using System;

#nullable disable

namespace App.Common
{
    public class ScriptException : Exception
    {
        public ScriptException()
        {
        }

        public ScriptException(string message)
          : base(message)
        {
        }

        public ScriptException(string message, Exception inner)
          : base(message, inner)
        {
        }
    }
}
