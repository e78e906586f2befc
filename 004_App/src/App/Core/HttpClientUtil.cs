/*
 * Hands out HttpClient instances through a process-wide, replaceable provider. HttpClientProvider
 * forwards every request to the IClientProvider set by Configure, which starts as
 * DefaultHttpClientFactory.
 */
using System.Net.Http;

namespace App.Core
{
    /// <summary>
    /// HttpClient Wrapper, to allow client certificate management.
    /// </summary>
    public interface IClientProvider
    {
        /// <summary>
        /// Get a client with the appropriate identity.
        /// </summary>
        /// <param name="service">The service endpoint for which the client is to be used.</param>
        /// <returns></returns>
        HttpClient CreateClient(string service);
    }

    /// <summary>
    /// Static holder. Configure affects every later CreateClient call in the process, and passing
    /// null makes CreateClient throw NullReferenceException.
    /// </summary>
    public class HttpClientProvider
    {
        /// <summary>
        /// The HTTP client provider.
        /// </summary>
        private static IClientProvider _provider = new DefaultHttpClientFactory();

        /// <summary>
        /// Sets the client provider.
        /// </summary>
        /// <param name="httpProvider">The HTTP provider.</param>
        public static void Configure(IClientProvider httpProvider)
        {
            _provider = httpProvider;
        }

        /// <summary>
        /// Create HttpClient without need for client certificate like server.
        /// </summary>
        /// <param name="service">The service to reach.</param>
        /// <returns>
        /// HttpClient
        /// </returns>
        public static HttpClient CreateClient(string service)
        {
            return _provider.CreateClient(service);
        }
    }

    /// <summary>
    /// HTTP client provider
    /// </summary>
    public class DefaultHttpClientFactory : IClientProvider
    {
        public HttpClient CreateClient(string service)
        {
            // Ignores the service name and returns a new HttpClient on each call, so the caller
            // owns it and must dispose it.
            return new HttpClient();
        }
    }
}
