using System;

namespace Events2
{
    /// <summary>
    /// A remote service (the hub or cloud server) could not be reached or refused a request.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message)
        {
        }

        public ServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
