using System;
using System.Reflection;

namespace Seldevel.Alerts
{

    /// <summary>
    ///   An Exception raised by the alert system.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class AlertException : Exception
    {
        public AlertException() : base() { }

        public AlertException(string message): base (message) { }

        public AlertException(string message, Exception inner): base (message, inner) { }
    }
}
