using System;

namespace App.Core
{
    /// <summary>
    /// Internal service errors.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class CacheException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CacheException"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public CacheException(string exception) : base(exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheException"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public CacheException(string exception, Exception innerException) : base(exception, innerException)
        {
        }
    }

    /// <summary>
    /// Internal service errors.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class StorageException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StorageException"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public StorageException(string exception) : base(exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageException"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public StorageException(string exception, Exception innerException) : base(exception, innerException)
        {
        }
    }

    /// <summary>
    /// Internal service errors.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class ConfigurationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationException"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public ConfigurationException(string exception) : base(exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationException"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public ConfigurationException(string exception, Exception innerException) : base(exception, innerException)
        {
        }
    }
}
