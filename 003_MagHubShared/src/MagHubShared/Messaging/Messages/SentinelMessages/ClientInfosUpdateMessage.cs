using System.Collections.Generic;
using MagHubShared.Data_Transfer_Objects;

namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// The client infos (with session sync states) a sentinel reports on connect.
    /// </summary>
    public class ClientInfosUpdateMessage
    {
        public List<SentinelInfo> ClientInfos { get; set; }
    }
}
