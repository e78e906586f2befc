/*
 * Starts a collector for a target address and, when persistence is initialized, binds it to a
 * newly created session, and also maps a session ID to a collector's user name.
 * StartCollectorAsync may first swap a special Magneto target name for a discovered device address
 * and removes any old session with the same ID. It then builds and configures the collector,
 * creates the session and applies its persistence and dynamic DNS modes before attaching it.
 * Finally it optionally starts the collector, registers it and passes non-Sentinel collectors to
 * the host monitor.
 */
using App.Common;
using App.Networking;
using App.Strings;
using MagHubShared;
using Remoting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.NetworkDiscovery;
using Seldevel.Persistence;

namespace Collector
{
	public partial class PingServerService : RemotableService, IPingServer, IPingServerSettings, IDisposable
	{
		private async Task<CollectorService> StartCollectorAsync(CollectorMode mode, string targetAddress, IPAddress address, string addressText, string sessionId, long intervalTicks, string description, string description2, long sessionId2, string configId, TimeSpan interval, long limit, bool enabled)
		{
			// If discovery finds devices, the first device's IP replaces the address and
			// targetAddress is cleared, so later steps treat it as a plain IP target; if none are
			// found, the inputs are kept; an unparsable IP throws LookupFailedException.
			if (mode == CollectorMode.Magneto && SidekickSpecialNameLookupOptions.IsSidekickTarget(targetAddress))
			{
				IEnumerable<DiscoveredDeviceInfoDTO> devices = await deviceFinderFactory().FindAsync(targetAddress);
				if (devices.Any())
				{
					if (!IPAddress.TryParse(devices.FirstOrDefault().IPString, out address))
					{
						throw new LookupFailedException(StringTable.GetString1661() + targetAddress);
					}
					targetAddress = string.Empty;
					addressText = address.ToString();
				}
			}
			// Only Magneto and Sentinel sessions with a non-empty ID are deleted before the new
			// collector is created.
			if (!string.IsNullOrEmpty(sessionId) && IsPersistenceInitialized() && (mode == CollectorMode.Magneto || mode == CollectorMode.Sentinel))
			{
				await DeleteSessionAsync(sessionId);
			}
			CollectorService collector = await CreateCollectorCoreAsync(mode, sessionId, intervalTicks, description, description2, sessionId2, null);
			if (configId != null)
			{
				await collector.SetConfigurationAsync(configId);
			}
			addressText = addressText.Trim();
			// A default (zero) interval leaves the collector's trace window as it is.
			if (interval != default(TimeSpan))
			{
				collector.SetTraceWindow(interval);
			}
			if (IsPersistenceInitialized())
			{
				ICollectorOptions session = await sessionStore.CreateSessionAsync(collector.HostName(), addressText, description, description2, sessionId2, intervalTicks, mode, !collector.IsPaused(), false, limit);
				session.SetSource(addressText.Split(' ').FirstOrDefault());
				if (mode == CollectorMode.Sentinel || mode == CollectorMode.Magneto)
				{
					await session.ApplyPersistence(SessionPersistenceMode.PersistLocally);
				}
				else
				{
					SessionPersistenceMode persistenceMode;
					// Other modes persist locally unless the ad hoc setting is on.
					if (!GetSettingsProvider().GetServerSettings().AdHocSettings.StartNewSessionsAdHocMode)
					{
						persistenceMode = SessionPersistenceMode.PersistLocally;
					}
					else
					{
						persistenceMode = SessionPersistenceMode.AdHoc;
					}
					await session.ApplyPersistence(persistenceMode);
				}
				DynamicDnsMode dnsMode = (DynamicDnsMode)GetSettingsProvider().GetServerSettings().DynamicDnsSettings.UpdateMode;
				await session.ApplyDynamicDns(dnsMode);
				collector.ReplaceStatusSource(session.GetController());
				await collector.AttachSessionAsync(session);
				await collector.RegisterTargetHostAsync(addressText, address, targetAddress);
				// DNS name resolution starts only for non-Magneto collectors whose targetAddress
				// is empty.
				if (mode != CollectorMode.Magneto && string.IsNullOrEmpty(targetAddress))
				{
					collector.HostSet().BeginResolveDnsName(GetDnsResolver(), collector.PrimaryHost());
				}
				if (mode == CollectorMode.Sentinel)
				{
					IDisposable profileLock = await collector.Profile().LockAsync(StringTable.GetString1662());
					// The finally releases the profile lock even when the scan throws.
					try
					{
						await session.VerifyScan(collector.Profile(), collector.HostSet(), true);
					}
					finally
					{
						profileLock?.Dispose();
					}
				}
			}
			if (enabled)
			{
				await collector.StartAsync();
			}
			// Registration happens whether or not the collector was started.
			await RegisterCollectorAsync(collector);
			if (mode != CollectorMode.Sentinel && hostMonitor != null)
			{
				await hostMonitor.AddCollectorAsync(collector, collector.PrimaryHost(), 0);
			}
			return collector;
		}

		public async Task<string> GetCollectorIDBySessionIDAsync(string sessionId)
		{
			// Returns null when no collector matches the session ID.
			return (await FindCollectorAsync(sessionId, true, StringTable.GetString10()))?.UserName();
		}
	}
}
