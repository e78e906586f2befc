/*
 * Connects the controller to the cloud hub through the hub service's Magneto and Sentinel clients.
 * Most methods check that the hub service and its Magneto client exist, throw a localized
 * exception if they don't, then forward the call and turn the reply (often a tuple or a
 * success/link pair) into a DTO, a string or an exception. CreateSentinel also stores the new
 * agent in the client settings. The two connection checks start a connection maintainer when
 * disconnected, wait one second, then report status text. Close shuts both hub clients, clears the
 * stored settings, closes local sessions and then announces that both connections are disabled.
 */
using System;
using System.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using App.Strings;
using MagHubClient;
using MagHubShared;
using Newtonsoft.Json;
using Remoting;
using Utils;
using Seldevel.Controller;
using Seldevel.PacketGenerator;
using SentinelInfo = MagHubShared.Data_Transfer_Objects.SentinelInfo;

namespace Collector {
	public partial class PingServerService : RemotableService
		, IPingServer, IPingServerSettings, IDisposable {
#region IPingServer
		public async Task<ClientSentinelInfo> CreateSentinel(string name){
			SentinelInfo result = await hubService?.MagnetoClient?.CreateSentinel(name);

			// add new sentinel to maghub client settings
			var info = ClientSentinelInfo.FromSentinelInfo(result);
			// The hub returns its own DTO, which is converted to the client type before it is
			// stored in the settings and returned.
			var s = d().GetMagHubClientSettings();

			// The add and the save happen under one lock on the settings object, so concurrent
			// creations cannot interleave and each save includes every added entry.
			lock(s){
				s.SentinelInfos.Add(info);
				d().SaveMagHubClientSettings(s);
			}

			return info;
		}

		public async Task DeleteSentinel(string name, bool shouldUninstall = false){
			// The same two guards open most methods here: one error when the hub service is
			// missing, another when its Magneto client is.
			if(hubService == null) throw new Exception(StringTable.GetCachedString1676());
			if(hubService.MagnetoClient == null) throw new Exception(StringTable.GetCachedString1677());

			// do not disconnect sentinel client, it will disonnect and reconnect again, after a few seconds error message will appear
			await hubService.MagnetoClient.DeleteSentinel(name, shouldUninstall);
		}
		public async Task ForceReconnect(string uniqueName){
			if(hubService == null) throw new Exception(StringTable.GetCachedString1676());
			if(hubService.MagnetoClient == null) throw new Exception(StringTable.GetCachedString1677());

			await hubService.MagnetoClient.ForceReconnect(uniqueName);
		}
		public async Task UpdateSentinelName(string name, string uniqueName){
			if(hubService == null) throw new Exception(StringTable.GetCachedString1676());
			if(hubService.MagnetoClient == null) throw new Exception(StringTable.GetCachedString1677());

			await hubService.MagnetoClient.UpdateSentinelName(name, uniqueName);
		}
		public async Task<SentinelInfoWithSessionCounts> GetSentinelInfo(long id){
			if(hubService == null) throw new Exception(StringTable.GetCachedString1676());
			if(hubService.MagnetoClient == null) throw new Exception(StringTable.GetCachedString1677());
			var sentinelInfos = await hubService.MagnetoClient.GetSentinelInfo(id);

			// The reply tuple maps to the result by position: Item1 is all sessions, Item2 is
			// associated sessions, Item3 is the agent info.
			return new SentinelInfoWithSessionCounts {
				AllSessions = sentinelInfos.Item1,
				AssociatedSessions = sentinelInfos.Item2,
				Info = ClientSentinelInfo.FromSentinelInfo(sentinelInfos.Item3),
			};
		}

		public async Task<string> CheckClientConnection(){
			var magnetoClient = hubService?.MagnetoClient;
			if(magnetoClient == null) {
				// When no client exists, the hub clients are rebuilt with the flag set to true,
				// then the client is read again.
				hubService.UpdateMagHubClients(true);
				magnetoClient = hubService?.MagnetoClient;
			}

			if(!magnetoClient.ConnectionState.IsConnected()) magnetoClient.StartConnectionMaintainer();
			// The one-second wait gives the maintainer time to connect, so the reply reflects the
			// state after that pause.
			await Task.Delay(1000);

			return magnetoClient.ConnectionState.IsConnected() ? StringTable.GetCachedString1679() : StringTable.GetCachedString1678() + magnetoClient.LastConnectionErrorMessage + StringTable.GetString33();
		}

		public async Task<string> TestSentinelConfiguration(){
			var sentinelClient = hubService?.SentinelClient;
			if(sentinelClient == null) {
				hubService.UpdateMagHubClients(true);
				sentinelClient = hubService?.SentinelClient;
			}

			if(!sentinelClient.IsConnected) sentinelClient.StartConnectionMaintainer();
			await Task.Delay(1000);

			if(sentinelClient.IsConnected) return StringTable.GetCachedString1679();

			// Build MagHub Config Urls
			var config = ((ClientBase)sentinelClient).MagHubConfigUrl;
			// The hub server addresses are joined into one string for the error text, so the reply
			// shows which hubs were tried.
			var magHubUrls = string.Join(StringTable.GetString17(), config.MagHubServers.Select(a => a.ToString()));

			return StringTable.GetCachedString1678() + sentinelClient.LastConnectionErrorMessage + StringTable.GetCachedString1680() + magHubUrls + StringTable.GetString33();
		}

		public async Task<string> SendSentinelAutoConfigLink(string urlId) {
			var result = await hubService?.MagnetoClient?.SendSentinelAutoConfigLink(urlId);
			// Item1 is the success flag, and Item2 holds either the result or the error message,
			// which becomes the exception text.
			if(!result.Item1) throw new Exception(result.Item2);
			return result.Item2;
		}

		// Return the AutoConfigUrl for the Client
		public async Task<string> AutoConfig() {
			var config = await GetAutoSentinelConfigLink();
			// Keeps the text after the last '/': "a/b/xyz" gives "xyz". If there is no '/',
			// LastIndexOf returns -1 and the whole string is kept.
			string url = config.Substring(config.LastIndexOf('/') + 1);
			return StringTable.GetCachedString1681() + url;
		}

		public async Task<string> SendSentinelMagicLink(string email, string message) {
			if(hubService == null) throw new Exception(StringTable.GetCachedString1676());
			if(hubService.MagnetoClient == null) throw new Exception(StringTable.GetCachedString1677());

			var response = await hubService.MagnetoClient.SendMagicLink(email, message);

			// Only the second item of the reply tuple is returned.
			return response.Item2;

		}

		public async Task ClearCloudConnectConfigAsync(){
			this.B()?.SentinelClient?.Close();
			this.B()?.MagnetoClient?.Close();

			d().ClearMaghubClientSettings();

			// Stop Local Collectors
			foreach(var clientState in legacySessions.Values.ToList()) {
				await clientState.CloseAsync(false);
			}

			// Set to null after disposal, so a second Close skips it through the null-conditional
			// call.
			aKX?.Dispose();
			aKX = null;

			akP?.Invoke(new CloudConnectConfigChangedArgs { MagnetoEnabled = false, SentinelEnabled = false });
		}



		public async Task<string> GetAutoSentinelConfigLink(){
			var config = await hubService?.MagnetoClient?.GetAutoSentinelConfigLink();
			// On failure the link field carries the error text, which is raised as the exception
			// message.
			if(!config.success) throw new Exception(config.link);
			return config.link;
		}
		public async Task<string> GetSentinelConfigLink(string uniqueName){
			var config = await hubService?.MagnetoClient?.GetSentinelConfigLink(uniqueName);
			if(!config.success) throw new Exception(config.link);
			return config.link;
		}
#endregion
	}
}
