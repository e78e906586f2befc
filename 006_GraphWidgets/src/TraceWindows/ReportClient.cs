using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;

namespace TraceWindows
{
    /// <summary>
    /// Writes exception bundles to the exception log file and sends them silently to the support endpoint;
    /// also packs files of the machine into the zip archive a support ticket carries. What it can't write
    /// goes to its sink.
    /// </summary>
    public class ReportClient
    {
        /// <summary>A zip archive of attached files.</summary>
        public class Archive
        {
            private readonly byte[] data;

            public Archive(byte[] data, IReadOnlyList<string> entries)
            {
                this.data = data;
                Entries = entries;
            }

            public IReadOnlyList<string> Entries { get; }

            /// <summary>The zip's bytes.</summary>
            public byte[] A() => data;
        }

        private readonly object gate = new object();
        private readonly string logFile;
        private readonly ReportSink sink;

        public ReportClient(string logFile, ReportSink sink)
        {
            this.logFile = logFile;
            this.sink = sink;
        }

        public string LogFile => logFile;

        /// <summary>Appends the bundle (its time, message and JSON) to the log file.</summary>
        public void A(ExceptionBundle bundle)
        {
            if (bundle == null)
                return;
            var entry = DateTime.UtcNow.ToString("o") + " " + bundle.ShortDisplayMessage + Environment.NewLine
                + bundle.ToJson(Formatting.Indented) + Environment.NewLine;
            try
            {
                lock (gate)
                {
                    var directory = Path.GetDirectoryName(logFile);
                    if (!string.IsNullOrEmpty(directory))
                        Directory.CreateDirectory(directory);
                    File.AppendAllText(logFile, entry);
                }
            }
            catch (Exception ex)
            {
                sink?.Invoke(ex.Message);
                sink?.Invoke(entry);
            }
        }

        /// <summary>Logs the bundle and sends it to the support endpoint in the background.</summary>
        public Task a(ExceptionBundle bundle)
        {
            A(bundle);
            if (bundle == null)
                return Task.CompletedTask;
            return Task.Run(async () =>
            {
                try
                {
                    var files = new[] { new D.DG.ReportAttachment(bundle.ToZip(), nameof(ExceptionBundle), (bundle.Id ?? nameof(ExceptionBundle)) + ".zip") };
                    await D.DG.A(c.ApplicationVersion.A().a(), AppShell.VersionInfo.J(), string.Empty, string.Empty,
                        bundle.ShortDisplayMessage, string.Empty, bundle.SystemState?.ToArray() ?? Array.Empty<string>(), files, CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    sink?.Invoke(ex.Message);
                }
            });
        }

        /// <summary>Packs the files that exist into a zip; null when none exists.</summary>
        public Archive A(IEnumerable<C.AttachmentFile> files)
        {
            var names = new List<string>();
            using (var buffer = new MemoryStream())
            {
                using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
                {
                    foreach (var file in files ?? Enumerable.Empty<C.AttachmentFile>())
                    {
                        try
                        {
                            if (string.IsNullOrEmpty(file?.Path) || !File.Exists(file.Path))
                                continue;
                            var name = string.IsNullOrEmpty(file.EntryName) ? Path.GetFileName(file.Path) : file.EntryName;
                            if (names.Contains(name))
                                continue;
                            var entry = zip.CreateEntry(name, CompressionLevel.Optimal);
                            using (var source = new FileStream(file.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                            using (var target = entry.Open())
                                source.CopyTo(target);
                            names.Add(name);
                        }
                        catch (Exception ex)
                        {
                            sink?.Invoke(ex.Message);
                        }
                    }
                }
                return names.Count == 0 ? null : new Archive(buffer.ToArray(), names);
            }
        }
    }
}
