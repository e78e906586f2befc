/*
 * Holds the client's sentinel info entries and the last sentinel exception bundle ID. The list
 * starts empty and is null only if a caller assigns null.
 */
using MagHubShared.Messaging.Messages.SentinelMessages;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    public class MagHubClientSettings
    {
        private List<ClientSentinelInfo> sentinelInfos = new List<ClientSentinelInfo>();

        public List<ClientSentinelInfo> SentinelInfos { get => sentinelInfos; set => sentinelInfos = value; }

        public long LastSentinelExceptionBundleID { get; set; }
    }
}
