/*
 * Declares an Exception subclass whose two constructors only forward their arguments to the base
 * class.
 */
using System;

namespace Events
{
    public class CollectorDisconnectedException : Exception
    {
        public CollectorDisconnectedException(string message) : base(message)
        {

        }
        /// <summary>
        /// The passed error stays reachable through InnerException for callers handling this
        /// exception.
        /// </summary>
        public CollectorDisconnectedException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
    
   
}
