using System.Net.Http;
using App.Core;

namespace A
{
    /// <summary>
    /// Hands out the HTTP client for a named service, through the process-wide <see cref="HttpClientProvider"/>.
    /// </summary>
    public class HttpClientFactory
    {
        public static HttpClient A(string service)
        {
            return HttpClientProvider.CreateClient(service);
        }
    }
}
