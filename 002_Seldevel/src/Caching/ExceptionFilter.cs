using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;

namespace Caching
{
    /// <summary>
    /// Takes exceptions apart for reports (the chain of inner exceptions, the stack trace lines,
    /// the public properties and the Data entries) and tells the exceptions that only mean the
    /// other side of a connection has gone.
    /// </summary>
    public static class ExceptionFilter
    {
        /// <summary>
        /// The exception that matters: wrappers that only carry another one (aggregate with a
        /// single inner exception, target invocation, type initialisation) are looked through.
        /// </summary>
        public static Exception TrueException(Exception ex)
        {
            while (ex != null)
            {
                if (ex is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                    ex = aggregate.InnerExceptions[0];
                else if ((ex is TargetInvocationException || ex is TypeInitializationException) && ex.InnerException != null)
                    ex = ex.InnerException;
                else
                    break;
            }
            return ex;
        }

        /// <summary>
        /// The exception and its inner exceptions, outermost first (every inner exception of an
        /// aggregate is followed).
        /// </summary>
        public static IEnumerable<Exception> GetInnermostExceptions(Exception ex)
        {
            var result = new List<Exception>();
            Collect(ex, result, 0);
            return result;
        }

        private static void Collect(Exception ex, List<Exception> result, int depth)
        {
            if (ex == null || depth > 32 || result.Contains(ex))
                return;
            result.Add(ex);
            if (ex is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                    Collect(inner, result, depth + 1);
            }
            else
            {
                Collect(ex.InnerException, result, depth + 1);
            }
        }

        /// <summary>The lines of the exception's stack trace.</summary>
        public static List<string> GetStackTraceAsStringList(Exception ex)
        {
            return (ex?.StackTrace ?? string.Empty)
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim())
                .ToList();
        }

        /// <summary>For each exception of the chain, its type and public readable properties as text.</summary>
        public static List<Dictionary<string, string>> GraphifySimple(Exception ex)
        {
            var list = new List<Dictionary<string, string>>();
            foreach (var e in GetInnermostExceptions(ex))
            {
                var properties = new Dictionary<string, string> { ["Type"] = e.GetType().FullName };
                foreach (var property in e.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.GetIndexParameters().Length > 0 || property.Name == nameof(Exception.InnerException)
                        || property.Name == nameof(Exception.Data) || property.Name == nameof(Exception.TargetSite))
                        continue;
                    try
                    {
                        properties[property.Name] = Convert.ToString(property.GetValue(e));
                    }
                    catch (Exception readError)
                    {
                        properties[property.Name] = readError.GetType().Name;
                    }
                }
                list.Add(properties);
            }
            return list;
        }

        /// <summary>For each exception of the chain, its Data entries as text.</summary>
        public static List<Dictionary<string, string>> GetData(Exception ex)
        {
            var list = new List<Dictionary<string, string>>();
            foreach (var e in GetInnermostExceptions(ex))
            {
                var data = new Dictionary<string, string>();
                foreach (DictionaryEntry entry in e.Data)
                    data[Convert.ToString(entry.Key)] = Convert.ToString(entry.Value);
                list.Add(data);
            }
            return list;
        }

        /// <summary>
        /// True when the exception only says that the connection to the other side is gone
        /// (the service closed, a socket or pipe broke, the call was cancelled): the caller marks
        /// the proxy closed and swallows it.
        /// </summary>
        public static bool A(Exception ex)
        {
            var e = TrueException(ex);
            return e is ObjectDisposedException
                || e is OperationCanceledException
                || e is SocketException
                || e is IOException
                || (e?.InnerException != null && A(e.InnerException));
        }
    }
}
