using System;
using System.Reflection;

namespace Seldevel.Alerts.Actions
{
    [Obfuscation(ApplyToMembers = true)]
    public class ModifySummaryException : Exception
    {
        /// <summary> Initializes a new instance of the <see cref="ModifySummaryException"/> class. </summary>
        public ModifySummaryException()
        {
        }

        /// <summary> Initializes a new instance of the <see cref="ModifySummaryException"/> class
        /// with a specified error message.</summary>
        /// <param name="message"> The message that describes the error.</param>
        public ModifySummaryException(string message) : base(message)
        {
        }

        /// <summary> Initializes a new instance of the <see cref="ModifySummaryException"/> class
        /// with a specified error message and a reference to the inner exception that is the
        /// cause of this exception.</summary>
        /// <param name="message"> The error message that explains the reason for the exception.</param>
        /// <param name="innerException"> The exception that is the cause of the current exception,
        /// or null if no inner exception is specified.</param>
        public ModifySummaryException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
