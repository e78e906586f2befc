using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Seldevel.Controller;
using SelfHostedWebAPI;
using SelfHostedWebAPI.Services;

namespace Seldevel.Persistence
{
    /// <summary>Reads stored data of sessions for the web services, through the running web server's ping server.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class PersistentDataBroker
    {
        private readonly IPingServer _pingServer;

        public PersistentDataBroker()
            : this(SelfHostedWebServer.Services?.GetService<SelfHostedPingServerService>()?.GetPingServer())
        {
        }

        public PersistentDataBroker(IPingServer pingServer)
        {
            _pingServer = pingServer;
        }

        /// <summary>The samples stored for a session (all its hosts when <paramref name="hostID"/> is 0).</summary>
        public async Task<long> SamplesCount(string sessionID, int hostID, CancellationToken cancellationToken = default)
        {
            if (_pingServer == null)
                throw new InvalidOperationException("The web server is not running");
            if (hostID != 0)
                throw new ArgumentOutOfRangeException(nameof(hostID), "Samples are counted per session");
            return await _pingServer.GetSampleCountForSessionAsync(sessionID, cancellationToken);
        }
    }
}
