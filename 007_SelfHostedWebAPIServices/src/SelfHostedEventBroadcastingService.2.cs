using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Models;
using Targets;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedEventBroadcastingService
    {
        /// <summary>The client method that receives a <see cref="WebUpdate"/>.</summary>
        public const string WebUpdateMethod = "WebUpdate";

        private readonly ConcurrentDictionary<string, byte> _hashcodes = new ConcurrentDictionary<string, byte>();

        /// <summary>The web IDs of summaries whose changes have been pushed to the clients.</summary>
        public ICollection<string> Hashcodes => _hashcodes.Keys;

        /// <summary>
        /// Pushes each update to the group of the web ID it is keyed by (the clients watching that
        /// target or summary); summary changes also go to every client, whose summary lists show them.
        /// </summary>
        public void BroadcastEventToClients(Dictionary<string, WebUpdate> updates)
        {
            if (updates == null || _hubContext == null)
                return;

            foreach (var update in updates)
            {
                _hubContext.Clients.Group(update.Key).SendAsync(WebUpdateMethod, update.Key, update.Value).Finally(ex => { });

                if (update.Value?.SummaryUpdates != null || update.Value?.SummaryRemovals != null)
                {
                    if (update.Value.SummaryUpdates != null)
                        foreach (string summaryId in update.Value.SummaryUpdates.Keys)
                            _hashcodes[summaryId] = 0;
                    _hubContext.Clients.All.SendAsync(WebUpdateMethod, update.Key, update.Value).Finally(ex => { });
                }
            }
        }
    }
}
