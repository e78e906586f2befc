/*
 * Builds the HTTP API and WebSocket stream URIs for the magneto and sentinel clients, each as host
 * plus api/v1/magneto or api/v1/sentinel followed by an action or "stream", with identity values
 * in the query string. It also produces the byte form of a sentinel identity used for server
 * verification. Only the scheme, host and port of the passed Uri are kept, so any path or query it
 * carries is dropped. Stream URIs also carry the per-process ID, the caller's version string and
 * the current time, so each call yields a different URI.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Seldevel.Utils;

namespace MagHubShared
{
    public static class ApiUriBuilder
    {
        /// <summary>
        /// Version path segment shared by every URI built here; it is static but not readonly, so
        /// changing it changes all URIs built afterwards.
        /// </summary>
        static  string API_VERSION = "v1";

        const bool USE_TLS = true;

        /// <summary>
        /// Created once when the class is first used, so every stream URI from this process reports
        /// the same process_id.
        /// </summary>
        static readonly string processID = GuidExtensions.NewBase32Guid();

        public static Uri CreateMagnetoApiUri(Uri host, string magnetoUniqueID, string magnetoKey, string machineID, string apiAction, params (string key, object value)[] queryParams)
        {
            string scheme = host.Scheme;
            if (string.IsNullOrEmpty(scheme))
                scheme = "https";

            Dictionary<string, object> query = new Dictionary<string, object>()
            {
                {"magneto_unique_id", magnetoUniqueID },
                {"magneto_key", magnetoKey },
                {"machine_id", machineID }
            };

            // Extra pairs are applied after the three identity keys, so a pair with an existing
            // key replaces that value instead of adding a duplicate; a null array is skipped.
            if(queryParams != null)
                foreach (var queryParam in queryParams)
                    query[queryParam.key] = queryParam.value;

            // The port comes from host.Port, so a host with no explicit port gets its scheme's
            // default, e.g. 443 for https.
            UriBuilder builder = new UriBuilder(scheme, host.Host, host.Port, $"api/{API_VERSION}/magneto/{apiAction}");
            builder.SetQuery(query);

            return builder.Uri;
        }

        public static Uri CreateSentinelApiUri(Uri host, string magnetoUniqueID, string magnetoKey, string machineID, string apiAction)
        {
            string scheme = host.Scheme;
            if (string.IsNullOrEmpty(scheme))
                scheme = "https";

            UriBuilder builder = new UriBuilder(scheme, host.Host, host.Port, $"api/{API_VERSION}/sentinel/{apiAction}");

            // The magnetoUniqueID and magnetoKey arguments are sent under the sentinel_unique_id
            // and sentinel_key names here.
            builder.SetQuery(new Dictionary<string, object>()
            {
                {"sentinel_unique_id", magnetoUniqueID },
                {"sentinel_key", magnetoKey },
                {"machine_id", machineID }
            });

            return builder.Uri;
        }

        public static Uri CreateMagnetoStreamUri(Uri uri, string magnetoUniqueID, string magnetoKey, string machineID, string version)
        {
            UriBuilder builder = new UriBuilder(uri.Scheme == "http" ? "ws": "wss", uri.Host, uri.Port, $"api/{API_VERSION}/magneto/stream");
            builder.SetQuery(new Dictionary<string, object>()
            {
                {"magneto_unique_id", magnetoUniqueID },
                {"magneto_key", magnetoKey },
                {"machine_id", machineID },
                {"process_id", processID },
                {"version_string", version },
                {"request_time", DateTime.UtcNow.ToUnixTime() }
            });

            return builder.Uri;
        }

        public static Uri CreateSentinelStreamUri(Uri uri, string sentinelUniqueID, string sentinelKey, string machineID, string version, int platform)
        {
            UriBuilder builder = new UriBuilder(uri.Scheme == "http" ? "ws" : "wss", uri.Host, uri.Port, $"api/{API_VERSION}/sentinel/stream");
            string machineName = Environment.MachineName;
            // Machine names longer than 100 characters are cut to their first 100 so the query
            // value stays bounded.
            if (machineName.Length > 100)
                machineName = Environment.MachineName?.Substring(0, 100);
            builder.SetQuery(new Dictionary<string, object>()
            {
                {"sentinel_unique_id", sentinelUniqueID },
                {"sentinel_key", sentinelKey },
                {"machine_id", machineID },
                {"process_id", processID },
                {"version_string", version },
                {"request_time", DateTime.UtcNow.ToUnixTime() },
                {"machine_name",machineName ?? "--noname--" },
                {"platform",platform },
            });

            return builder.Uri;
        }

        /// <summary>
        /// Joins the three values with \n and encodes them as UTF-8, e.g. "a", "b", "c" give the
        /// bytes of "a\nb\nc"; a null value becomes an empty segment.
        /// </summary>
        public static byte[] GetServerVerificationContents(string sentinelUniqueID, string sentinelKey, string machineID)
        {
            return Encoding.UTF8.GetBytes(String.Join("\n", sentinelUniqueID, sentinelKey, machineID));
        }
    }
}
