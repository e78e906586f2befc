using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppShell;

namespace D
{
    /// <summary>
    /// Sends support tickets and exception reports to the support endpoint (PlatformSettings.SupportReportUrl):
    /// one multipart form POST with the version, the sender, the messages, the system lines and the attached
    /// files. With no endpoint set nothing is sent.
    /// </summary>
    public static class DG
    {
        /// <summary>A file attached to a report: its bytes, the form field it goes in and its file name.</summary>
        public class ReportAttachment
        {
            public ReportAttachment(byte[] data, string name, string fileName)
            {
                Data = data ?? Array.Empty<byte>();
                Name = name;
                FileName = fileName;
            }

            public byte[] Data { get; }

            public string Name { get; }

            public string FileName { get; }
        }

        private static readonly Lazy<HttpClient> client = new Lazy<HttpClient>(() => new HttpClient { Timeout = TimeSpan.FromMinutes(2) });

        /// <summary>The endpoint reports go to; null when none is set or it is not an http/https address.</summary>
        public static Uri Endpoint
        {
            get
            {
                var url = AppDelegate.h()?.SupportReportUrl;
                if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
                    return null;
                return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps ? uri : null;
            }
        }

        /// <summary>Sends a report; false when no endpoint is set. A refusal of the endpoint throws.</summary>
        public static async Task<bool> A(c.ApplicationVersion.VersionNumber version, string fullVersion, string userName, string userEmail,
            string subject, string userMessage, string[] systemLines, ReportAttachment[] files, CancellationToken cancellationToken)
        {
            var endpoint = Endpoint;
            if (endpoint == null)
                return false;

            using (var form = new MultipartFormDataContent())
            {
                form.Add(new StringContent(version?.A() ?? string.Empty, Encoding.UTF8), nameof(version));
                form.Add(new StringContent(fullVersion ?? string.Empty, Encoding.UTF8), nameof(fullVersion));
                form.Add(new StringContent(userName ?? string.Empty, Encoding.UTF8), nameof(userName));
                form.Add(new StringContent(userEmail ?? string.Empty, Encoding.UTF8), nameof(userEmail));
                form.Add(new StringContent(subject ?? string.Empty, Encoding.UTF8), nameof(subject));
                form.Add(new StringContent(userMessage ?? string.Empty, Encoding.UTF8), nameof(userMessage));
                form.Add(new StringContent(string.Join(Environment.NewLine, systemLines ?? Array.Empty<string>()), Encoding.UTF8), nameof(systemLines));
                foreach (var file in files ?? Array.Empty<ReportAttachment>())
                {
                    var content = new ByteArrayContent(file.Data);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    form.Add(content, file.Name ?? nameof(files), string.IsNullOrEmpty(file.FileName) ? nameof(files) : file.FileName);
                }

                using (var response = await client.Value.PostAsync(endpoint, form, cancellationToken).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                }
            }
            return true;
        }
    }
}
