using System;
using Newtonsoft.Json;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// An exception that carries an exception bundle made elsewhere (another process: the helper service's
    /// boundary, a crash report); its message is the bundle's short message. Reporting it reports the bundle
    /// it carries rather than a new one.
    /// </summary>
    public class BundleExceptionWrapper : Exception
    {
        private readonly ExceptionBundle bundle;

        public BundleExceptionWrapper(ExceptionBundle bundle, Exception innerException)
            : base(bundle?.ShortDisplayMessage, innerException)
        {
            this.bundle = bundle ?? new ExceptionBundle();
        }

        /// <summary>The bundle carried.</summary>
        public ExceptionBundle A() => bundle;

        /// <summary>The wrapper in the exception or among its inner exceptions; null when there is none.</summary>
        public static BundleExceptionWrapper A(Exception error)
        {
            for (var current = error; current != null; current = current.InnerException)
            {
                if (current is BundleExceptionWrapper wrapper)
                    return wrapper;
                if (current is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                    continue;
            }
            return null;
        }

        /// <summary>A wrapper of the bundle given as JSON (as ExceptionBundle.ToJson writes it).</summary>
        public static BundleExceptionWrapper A(string json, Exception innerException)
        {
            var bundle = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<ExceptionBundle>(json);
            return new BundleExceptionWrapper(bundle, innerException);
        }
    }
}
