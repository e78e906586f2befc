using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.Licensing;

namespace C
{
    /// <summary>
    /// The system lines of a support ticket: licence state, the ping server's version and database check,
    /// the trace configurations, the data files present, and the cloud-connect state. Each line starts with
    /// the name of what it describes.
    /// </summary>
    public static class Cu
    {
        /// <summary>A data file the ticket lists: a label and its path.</summary>
        public class FileEntry
        {
            public string Label { get; private set; }

            public string Path { get; private set; }

            public void a(string label) => Label = label;

            public void A(string path) => Path = path;
        }

        /// <summary>The licence service's state lines (without the key).</summary>
        public static Task<IEnumerable<string>> A(ILicenseService licenseService, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            IEnumerable<string> lines = licenseService?.GetDebugInfo(false, false) ?? Array.Empty<string>();
            return Task.FromResult(lines);
        }

        /// <summary>The ping server's version and the result of its database check.</summary>
        public static async Task<string> a(IPingServer pingServer, CancellationToken cancellationToken)
        {
            var integrity = await pingServer.GetDatabaseIntegrityAsync().ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            return nameof(IPingServer.GetServerVersion) + "=" + pingServer.GetServerVersion() + Environment.NewLine
                + nameof(IPingServer.GetDatabaseIntegrityAsync) + "=" + string.Join(Environment.NewLine, integrity ?? Array.Empty<string>());
        }

        /// <summary>The trace configurations of the ping server, as JSON.</summary>
        public static Task<string> A(IPingServer pingServer, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var configurations = pingServer.GetConfigurations();
            return Task.FromResult(nameof(IPingServerSettings.GetConfigurations) + "=" + JsonConvert.SerializeObject(configurations, Formatting.Indented));
        }

        /// <summary>One line per data file: its label, path, size and last change, or that it is absent.</summary>
        public static Task<string> A(List<FileEntry> entries, CancellationToken cancellationToken)
        {
            var lines = new List<string>();
            foreach (var entry in entries ?? new List<FileEntry>())
            {
                cancellationToken.ThrowIfCancellationRequested();
                var file = string.IsNullOrEmpty(entry.Path) ? null : new FileInfo(entry.Path);
                lines.Add(file != null && file.Exists
                    ? entry.Label + "=" + file.FullName + " " + file.Length + " " + file.LastWriteTimeUtc.ToString("o")
                    : entry.Label + "=" + entry.Path + " " + nameof(File.Exists) + "=" + false);
            }
            return Task.FromResult(string.Join(Environment.NewLine, lines));
        }

        /// <summary>The cloud-connect state: sentinel and agent connections and the cloud sessions; the data folder named.</summary>
        public static async Task<string[]> A(string dataDirectory, IPingServer pingServer, CancellationToken cancellationToken)
        {
            var lines = new List<string> { nameof(dataDirectory) + "=" + dataDirectory };
            if (pingServer == null)
                return lines.ToArray();
            try
            {
                var sentinel = await pingServer.GetSentinelConnectionInfo().ConfigureAwait(false);
                if (sentinel != null)
                    lines.Add(nameof(IPingServer.GetSentinelConnectionInfo) + "=" + sentinel.ConnectionState + " " + sentinel.OpenSentinelSessions + " " + sentinel.LastConnectionErrorMessage);
            }
            catch (Exception ex)
            {
                lines.Add(nameof(IPingServer.GetSentinelConnectionInfo) + "=" + ex.Message);
            }
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var magneto = await pingServer.GetMagnetoConnectionInfo().ConfigureAwait(false);
                if (magneto != null)
                    lines.Add(nameof(IPingServer.GetMagnetoConnectionInfo) + "=" + magneto.ConnectionState + " " + magneto.OpenMagnetoSessions + " " + magneto.LastConnectionErrorMessage);
            }
            catch (Exception ex)
            {
                lines.Add(nameof(IPingServer.GetMagnetoConnectionInfo) + "=" + ex.Message);
            }
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var sessions = await pingServer.GetCloudConnectSessionInfosAsync().ConfigureAwait(false);
                foreach (var session in sessions ?? Array.Empty<Seldevel.Model.ICloudConnectSessionInfo>())
                    lines.Add(nameof(IPingServer.GetCloudConnectSessionInfosAsync) + "=" + JsonConvert.SerializeObject(session));
            }
            catch (Exception ex)
            {
                lines.Add(nameof(IPingServer.GetCloudConnectSessionInfosAsync) + "=" + ex.Message);
            }
            return lines.ToArray();
        }
    }
}
