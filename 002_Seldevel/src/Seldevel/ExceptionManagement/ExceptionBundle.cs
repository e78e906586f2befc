/*
 * Captures an exception and its environment as a report that can be turned into JSON or a zip
 * archive. A bundle is built either from a live exception, which the lazy getters read on first
 * access and then cache, or empty for deserialization, in which case each getter only returns what
 * a setter stored. Serializing runs every getter, so the derived values are computed at that
 * point. The exception chain is read through ExceptionFilter and reversed, and the same order
 * feeds the messages, traces, hash and display text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Caching;
using CacheEntries;

namespace Seldevel.ExceptionManagement
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ExceptionBundle
    {
        private Exception _exception;

        /// <summary>
        /// Sets Id to a new GUID string and stamps the UTC time and the full app version, so two
        /// bundles of the same exception still get distinct Ids.
        /// </summary>
        public ExceptionBundle(Exception ex)
        {
            _exception = ex;
            Id = Guid.NewGuid().ToString();
            DateTimeOccured = global::Utils.Clock.UtcNow;
            FullVersion = AppVersion.GetCurrent().ToFullVersionString();
        }

        /// <summary>
        /// Leaves _exception null, so every lazy getter below skips computing and returns only the
        /// value deserialization or a caller assigned, possibly null.
        /// </summary>
        public ExceptionBundle() { }
        private ExceptionBundle _innerBundleDeserialized;
        public ExceptionBundle InnerExceptionBundle
        {
            // A live InnerException wins over a stored bundle, and each get builds a fresh
            // ExceptionBundle with its own new Id and timestamp.
            get
            {
                if (_exception?.InnerException != null)
                {
                    return new ExceptionBundle(_exception.InnerException);
                }

                if (_innerBundleDeserialized != null)
                {
                    return _innerBundleDeserialized;
                }
                return null;
            }
            set
            {
                _innerBundleDeserialized = value;
            }
        }
        private List<string> _exceptionMessages;
        public List<string> ExceptionMessages
        {
            get
            {
                // The null check on _exception keeps a deserialized bundle from ever computing; a
                // list it was given, even an empty one, is returned as is.
                if (_exceptionMessages != null || _exception == null)
                {
                    return _exceptionMessages;
                }
                _exceptionMessages = ExceptionFilter.GetInnermostExceptions(_exception)
                    .Reverse()
                    .Select(ex => $"{ex.GetType().ToString()}: {ex.Message}")
                    .ToList();
                return _exceptionMessages;
            }
            set
            {
                _exceptionMessages = value;
            }
        }
        public string WebLog { get; set; }
        private List<string> _exceptionStackTraces;
        public List<string> ExceptionStackTraces
        {
            get
            {
                if (_exceptionStackTraces != null || _exception == null)
                {
                    return _exceptionStackTraces;
                }
                _exceptionStackTraces = ExceptionFilter.GetInnermostExceptions(_exception)
                    .Reverse()
                    .SelectMany(ex => ExceptionFilter.GetStackTraceAsStringList(ex))
                    .ToList();
                return _exceptionStackTraces;
            }
            set
            {
                _exceptionStackTraces = value;
            }
        }
        private List<string> _originalExceptionStackTraces;
        public List<string> OriginalExceptionStackTraces
        {
            get
            {
                if (_originalExceptionStackTraces != null || _exception == null)
                {
                    return _originalExceptionStackTraces;
                }
                // Unlike ExceptionStackTraces, this keeps the raw StackTrace text split on CRLF or
                // LF with blank lines dropped, and an exception with no StackTrace adds no lines
                // rather than failing.
                _originalExceptionStackTraces = ExceptionFilter.GetInnermostExceptions(_exception)
                    .Reverse()
                    .SelectMany(ex => ex.StackTrace?.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                                      ?? new string[0])
                    .ToList();
                return _originalExceptionStackTraces;
            }
            set
            {
                _originalExceptionStackTraces = value;
            }
        }
        private List<Dictionary<string, string>> _exceptionProperties;
        public List<Dictionary<string, string>> ExceptionProperties
        {
            get
            {
                if (_exceptionProperties != null || _exception == null)
                {
                    return _exceptionProperties;
                }
                _exceptionProperties = ExceptionFilter.GraphifySimple(_exception);
                return _exceptionProperties;
            }
            set
            {
                _exceptionProperties = value;
            }
        }
        public string FullVersion { get; set; }
        /// <summary>
        /// Defaults to 2 for newly built reports; a deserialized report keeps the value stored in
        /// its JSON.
        /// </summary>
        public int ReportVersion { get; set; } = 2;
        private List<Dictionary<string, string>> _exceptionData;
        public List<Dictionary<string, string>> ExceptionData
        {
            get
            {
                if (_exceptionData != null || _exception == null)
                {
                    return _exceptionData;
                }
                _exceptionData = ExceptionFilter.GetData(_exception);
                return _exceptionData;
            }
            set
            {
                _exceptionData = value;
            }
        }
        // Not JSON serializable, but has man potential uses
        [JsonIgnore]
        public Exception OriginalException => _exception;
        public string Id { get; set; }
        public long CloudID { get; set; }
        [JsonIgnore]
        public byte[] Screenshot { get; set; }
        [JsonIgnore]
        public byte[] ZippedMasterFile { get; set; }
        public string[] LicenseInfo { get; set; }
        public string[] CloudConnectInfo { get; set; }
        public List<string> SystemState { get; set; }
        public List<string> SystemRunnningProcesses { get; set; }
        public DateTime DateTimeOccured { get; set; }
        public string SerializedSettings { get; set; }
        public Dictionary<string, string[]> ThreadStackTraces { get; set; }
        public bool WasServiceBoundaryException { get; set; }

        private string _exceptionType;
        public string ExceptionType
        {
            get
            {
                if (_exceptionType != null || _exception == null)
                {
                    return _exceptionType;
                }
                // Holds the same value FullTypeName computes, the full name of the exception
                // ExceptionFilter.TrueException picks.
                _exceptionType = ExceptionFilter.TrueException(_exception).GetType().FullName;
                return _exceptionType;
            }
            set
            {
                _exceptionType = value;
            }
        }

        /// <summary>
        /// One SHA256 instance is created on first use and shared by every bundle through this
        /// static field.
        /// </summary>
        private static SHA256 _shaProvider;
        private string _stackTraceHash;
        public string StackTraceHash
        {
            get
            {
                if (_stackTraceHash != null || _exception == null)
                {
                    return _stackTraceHash;
                }

                // Only type names and stack traces go into the hashed text, so two failures that
                // differ just in their messages get the same hash.
                string all = string.Join("\r\n", ExceptionFilter.GetInnermostExceptions(_exception)
                                         .Reverse()
                                         .Select(ex => ex.GetType().FullName + " " + (ex.StackTrace ?? string.Empty)));

                _shaProvider = _shaProvider ?? SHA256.Create();

                var hashByteArray = _shaProvider.ComputeHash(Encoding.UTF8.GetBytes(all));
                // BitConverter gives upper-case pairs split by dashes, e.g. bytes 0x0A 0xFF become
                // "0A-FF" and then "0AFF"; a 32-byte SHA-256 digest becomes 64 hex characters.
                _stackTraceHash = BitConverter.ToString(hashByteArray).Replace("-", string.Empty);

                return _stackTraceHash;
            }
            set
            {
                _stackTraceHash = value;
            }
        }
        private string _fullTypeName;
        public string FullTypeName
        {
            get
            {
                if (_fullTypeName != null || _exception == null)
                {
                    return _fullTypeName;
                }
                _fullTypeName = ExceptionFilter.TrueException(_exception).GetType().FullName;
                return _fullTypeName;
            }
            set
            {
                _fullTypeName = value;
            }
        }
        /// <summary>
        /// Matches only when the full names are exactly equal, so a subclass of T returns false,
        /// and it works on deserialized bundles because it reads the stored FullTypeName.
        /// </summary>
        public bool IsExceptionType<T>() where T : Exception
        {
            return typeof(T).FullName == FullTypeName;
        }
        private string _displayMessage;
        public string DisplayMessage
        {
            get
            {
                if (_displayMessage != null || _exception == null)
                {
                    return _displayMessage;
                }

                // Each part is "Type: message", a CRLF, then the trace lines, and parts are joined
                // by " ==> "; Trim applies to the whole joined string, not to each part.
                _displayMessage = string.Join(" ==> ", ExceptionFilter.GetInnermostExceptions(_exception)
                                              .Reverse()
                                              .Select(ex => ex.GetType().FullName + ": " + ex.Message + "\r\n" + string.Join("\r\n", ExceptionFilter.GetStackTraceAsStringList(ex))))
                                              .Trim();

                return _displayMessage;
            }
            set
            {
                _displayMessage = value;
            }
        }
        private string _shortDisplayMessage;
        public string ShortDisplayMessage
        {
            get
            {
                if (_shortDisplayMessage != null || _exception == null)
                {
                    return _shortDisplayMessage;
                }

                // Only the message of the exception TrueException picks is kept, with no type name
                // or trace.
                _shortDisplayMessage = ExceptionFilter.TrueException(_exception).Message;
                return _shortDisplayMessage;
            }
            set
            {
                _shortDisplayMessage = value;
            }
        }
        public ExceptionBundle ClientBoundaryExceptionBundle { get; set; }

        /// <summary>
        /// Replaces both SystemState and SystemRunnningProcesses from one snapshot, overwriting any
        /// earlier values.
        /// </summary>
        public void SetSystemState(SystemStateSnapshot state)
        {
            SystemState = state.ToStrCollection();
            SystemRunnningProcesses = state.RunningProcesses;
        }

        public string ToJson(Formatting format = Formatting.None)
        {
            // Serializes every public property not marked JsonIgnore, so the screenshot and master
            // file bytes never reach the JSON, while InnerExceptionBundle nests recursively.
            return JsonConvert.SerializeObject(this, format);
        }

        public byte[] ToZip()
        {
            using (var memoryStream = new MemoryStream())
            {
                // The true leaveOpen flag keeps memoryStream usable after the archive is disposed,
                // which must happen before ToArray because the zip central directory is written on
                // dispose.
                using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    ZipArchiveEntry reportFileEntry = archive.CreateEntry("exceptionbundle.json", CompressionLevel.Fastest);
                    using (Stream entryStream = reportFileEntry.Open())
                    {
                        using (var writer = new StreamWriter(entryStream))
                        {
                            // The report is written indented, unlike the compact default of
                            // ToJson.
                            writer.Write(ToJson(Formatting.Indented));
                        }
                    }
                    // settings.json is added only when SerializedSettings is non-empty, so an
                    // archive may hold one entry or two.
                    if (!string.IsNullOrEmpty(SerializedSettings))
                    {
                        ZipArchiveEntry settingsFileEntry = archive.CreateEntry("settings.json", CompressionLevel.Fastest);
                        using (Stream entryStream = settingsFileEntry.Open())
                        {
                            using (var writer = new StreamWriter(entryStream))
                            {
                                writer.Write(SerializedSettings);
                            }
                        }
                    }
                }

                // Runs after the archive's using block closes, so the returned bytes form a
                // complete zip file.
                var result = memoryStream.ToArray();
                return result;
            }
        }
    }
}
