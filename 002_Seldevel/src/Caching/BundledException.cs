/*
 * Lets exception bundles that were serialized to JSON be rethrown and inspected as ordinary
 * exceptions. FromJson deserializes a bundle, and FromBundle turns it and its chain of inner
 * bundles into nested BundledException objects. The overridden Message, Data and StackTrace then
 * read from the stored bundle rather than from this object's own state. FindBundledException
 * locates such an exception in an inner chain, and IsExceptionOfType tests its recorded type by
 * name.
 */
using System;
using System.Collections.Generic;
using Seldevel.ExceptionManagement;
using Newtonsoft.Json;
using App.Strings;

namespace Caching
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// True when the exception is T or derives from it, or when it is a BundledException whose
        /// bundle records exactly T's full name. A bundled ArgumentNullException therefore does not
        /// match T = ArgumentException, though a live one would. Only the given exception is
        /// checked, not its inner chain.
        /// </summary>
        public static bool IsExceptionOfType<T>(this Exception exception) where T : Exception
        {
            if (exception is T)
            {
                return true;
            }

            if (exception is BundledException && (exception as BundledException).MatchesType<T>())
            {
                return true;
            }

            return false;
        }
    }

	public class BundledException : Exception
	{
        //Note: This isn't the originally thrown bundle, but one regenerated from serialization, not the same object anymore.
        private ExceptionBundle bundle;
        public ExceptionBundle GetBundle() { return bundle; }
        private void SetBundle(ExceptionBundle value) { bundle = value; }


        public bool MatchesType<T>() where T : Exception
        {
            return this.GetBundle().ExceptionType == typeof(T).FullName;
        }

        /// <summary>
        /// Prefers the bundle's short message, then its display message, then the constructor
        /// message, which FromBundle also sets to the short message.
        /// </summary>
        public override string Message
        {
            get { return this.GetBundle()?.ShortDisplayMessage ?? this.GetBundle()?.DisplayMessage ?? base.Message; }
        }

        /// <summary>
        /// Builds a new dictionary on each read by merging every non-null dictionary in
        /// ExceptionData in order; when two share a key, the later value wins.
        /// </summary>
        public override System.Collections.IDictionary Data
        {
            get
            {
                Dictionary<string, string> allData = new Dictionary<string, string>();
                if (this.GetBundle()?.ExceptionData != null)
                {
                    foreach (Dictionary<string, string> data in this.GetBundle().ExceptionData)
                    {
                        if (data != null)
                        {
                            foreach (KeyValuePair<string, string> d in data)
                            {
                                allData[d.Key] = d.Value;
                            }
                        }
                    }
                }

                return allData;
            }
        }

        public override string StackTrace
        {
            get
            {
                if (this.GetBundle()?.OriginalExceptionStackTraces == null)
                {
                    return null;
                }
                // Joins the original stack traces with a string-table separator, and returns null
                // when the bundle has none.
                return string.Join(StringTable.GetString25(), this.GetBundle()?.OriginalExceptionStackTraces);
            }
        }

        /// <summary>
        /// Walks the InnerException chain from the outside in and returns the first
        /// BundledException, or null if the chain ends without one.
        /// </summary>
        public static BundledException FindBundledException(Exception exception)
        {
            if (exception is BundledException)
            {
                return (BundledException)exception;
            }

            if (exception.InnerException != null)
            {
                return BundledException.FindBundledException(exception.InnerException);
            }


            return null;
        }

        /// <summary>
        /// Converts the inner-bundle chain first, so a bundle nested three deep becomes three
        /// nested BundledException objects.
        /// </summary>
        private static BundledException FromBundle(ExceptionBundle source)
        {
            Exception innerException = null;
            if (source.InnerExceptionBundle != null)
            {
                innerException = BundledException.FromBundle(source.InnerExceptionBundle);
            }

            return new BundledException(source.ShortDisplayMessage, innerException, source);
        }

        /// <summary>
        /// A non-null message replaces only the outermost bundle's short message.
        /// </summary>
        public static BundledException FromJson(string json, string message = null)
        {
            try
            {
                var b = JsonConvert.DeserializeObject<ExceptionBundle>(json);
                if (message != null)
                {
                    b.ShortDisplayMessage = message;
                }

                return BundledException.FromBundle(b);
            }
            catch (Exception ex)
            {
                // Any exception while deserializing or rebuilding is caught and turned into a
                // bundle of a parse-error exception that carries the raw JSON in its Data, so a
                // parse failure comes back as a BundledException instead of being thrown.
                Exception newEx = new Exception(StringTable.GetBundleParseError(), ex);
                newEx.Data[StringTable.GetBundleDataKey()] = json;
                return BundledException.FromBundle(new ExceptionBundle(newEx));
            }
        }

        public BundledException(string message, Exception innerException, ExceptionBundle source)
            : base(message, innerException)
        {
            this.SetBundle(source);
        }
    }
}
