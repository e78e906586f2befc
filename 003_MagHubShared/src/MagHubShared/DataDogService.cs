using System.Net.Http;
using Seldevel.Utils;
using System.Text;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MagHubShared
{
    public class DataDogService
    {
        private const string DATADOG_API_LOCATION = "https://api.datadoghq.com/api/v2/series";

        private const string DATADOG_API_HEADER = "DD-API-KEY";

        private readonly string _datadogApiKey;

        private readonly string _serviceName;

        private readonly string _host;

        readonly HttpClient _httpClient = new HttpClient();

        public DataDogService(string datadogApiKey, string serviceName, string hostName)
        {
            _datadogApiKey = datadogApiKey;
            _serviceName = serviceName;
            _host = hostName;
            _httpClient.DefaultRequestHeaders.Add(DATADOG_API_HEADER, _datadogApiKey);
        }

        /// <summary>
        /// This function will attempt to post the series it is passed to the DataDog Times Series API
        ///
        /// https://docs.datadoghq.com/api/latest/metrics/#submit-metrics
        ///
        /// The value of 'series' should be an array of objects that look like this, as specified
        /// in the API documentation:
        ///
        /// {
        ///     "metric" "process.web_workers_active_count",
        ///     "type": 1
        ///     "points" [
        ///         {
        ///             "timestamp": 1636629071,
        ///             "value" 23
        ///         }
        ///     ],
        ///     "resources": [  // this determines the host identifier within DataDog
        ///         {
        ///             "name": "i-67ce73ea",
        ///             "type": "host"
        ///         }
        ///     ]
        /// }
        ///
        /// Or you can provide already anonymous objects
        ///
        /// var  new { metric = "...", type = 1, points = new {timestamp...
        ///
        /// </summary>
        public async Task PostSeriesToDataDog(object[] series)
        {
            if (string.IsNullOrEmpty(_datadogApiKey))
                return;

            var dataDogPayload = new
            {
                series = series
            };
            // use Newtonsoft.JSON tobuild the payload,

            var res = JsonConvert.SerializeObject(dataDogPayload);

            var content = new StringContent(res, Encoding.UTF8, "application/json");
            using (var response = await _httpClient.PostAsync(DATADOG_API_LOCATION, content))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Wraps a given count of serivces to an anonymous object that data dog wants
        /// </summary>
        public object BuildCountSeries(string metricName, long counter)
        {
            /*
              "metric" "process.web_workers_active_count",
              "type": 1
              "points" [
                  {
                      "timestamp": 1636629071,
                      "value" 23
                  }
              ],
              "resources": [  // this determines the host identifier within DataDog
                  {
                      "name": "i-67ce73ea",
                      "type": "host"
                  }
              ]
            */

            var points = new[]
            {
                new
                {
                    timestamp = DateTime.UtcNow.ToUnixTimeSeconds(),
                    value = counter
                }
            };

            // resource is the group which this is being associated with
            var resources = new[] {
                new { name = _host, type = "host" }
            };

            return new
            {
                metric = $"{this._serviceName}.{metricName.ToLowerInvariant()}",
                type = 1,
                points = points,
                resources = resources
            };
        }
    }
}
