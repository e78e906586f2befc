using System;

namespace App.Core
{
    /// <summary>
    /// Exception raised when a lock cannot be acquired.
    /// </summary>
    public class LockAcquisitionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LockAcquisitionException"/> class.
        /// </summary>
        public LockAcquisitionException() : base(Localization.Messages.GetLiteral48())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LockAcquisitionException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public LockAcquisitionException(string message) : base(Localization.Messages.GetLiteral49() + message)
        {
        }
    }
}
