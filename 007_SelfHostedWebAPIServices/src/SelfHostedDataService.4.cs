/*
 * Parses hyphen-separated session and target IDs and passes restart, custom-value and creation
 * requests on to collectors. Creating a collector resolves the target address when needed, creates
 * a trace through the ping server service, fetches the resulting collector and then optionally
 * applies a persistence mode. The permission lookup grants Edit whenever no user manager is
 * present.
 */
using Identifiers;
using Targets;
using e;
using SharedWebAPI.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        public async Task<string> RestartTraceOrCreateIfDoesNotExist(string sessionId)
        {
            // StringSplitOptions.None keeps empty parts, unlike the target methods below, so
            // "a--b" yields three parts here rather than two.
            var split = sessionId.Split(new[] { "-" }, StringSplitOptions.None);
            return (await ResetAndRestart(split)).B() + Text.StringTable.GetString101();
        }

        public async Task RestartAllTracesOrCreateIfDoNotExist(string[] ids)
        {
            // Collectors are fetched and adjusted one at a time, each awaited before the next, so
            // an exception for one ID stops processing of every ID after it.
            foreach (var idObj in ids.Select(EntityId.A))
            {
                var se = await GetCollectorBySessionId(idObj.A());
                await se.AdjustRouteAsync(!se.A());
            }
        }

        public async Task RestartTargetTraceAsync(string ID)
        {
            // IDs starting with "server-" in any letter case are rejected before any parsing or
            // lookup.
            if (ID.StartsWith("server-", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Cannot restart the server session, please restart using other tools");
            }

            // For "abc-7" the parts are ["abc", "7"]: the first picks the collector and the second
            // must parse as an int.
            var split = ID.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length < 2)
                throw new Exception("Not a valid ID");

            // The collector is looked up before the second part is validated, so a non-numeric
            // agent part throws only after this lookup has run.
            var coll = await GetCollector(split.First());

            if (!int.TryParse(split[1], out var ip))
                throw new Exception("Invalid agent ID");

            // The parsed int from the second ID part is the value passed here.
            await coll.ReResolveDnsNameAsync(ip);
        }

        public async Task SetCustomValueForTarget(string ID, string key, string value)
        {
            if (ID.StartsWith("server-", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Cannot restart the server session, please restart using other tools");
            }

            var split = ID.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length < 2)
                throw new Exception("Not a valid ID");

            var coll = await GetCollector(split.First());

            if (!int.TryParse(split[1], out var ip))
                throw new Exception("Invalid agent ID");

            // The exact key "arbitraryhost" renames the host instead of being stored as a custom
            // value; every other key is stored as given.
            if (key == "arbitraryhost")
                await coll.RenameHostAsync(ip, value);
            else
                await coll.SetCustomValueAsync(ip, key, value);
        }

        public async Task<ICollector> CreateCollector(
            string targetName,
            string configId = null,
            double? traceInterval = null,
            long? agentId = null,
            byte? persistenceMode = null)
        {
            var tt = TargetInfo.A(targetName, false);
            var targetIP = tt.E();
            // Resolution is tried only when the IpAddressChecks test holds, agentId is null or not
            // positive, and the name is not a sidekick target; if the test still holds after
            // resolving, creation fails with an exception that names the target.
            if (IpAddressChecks.A(targetIP) && agentId.GetValueOrDefault() <= 0 &&
                !MagHubShared.SidekickSpecialNameLookupOptions.IsSidekickTarget(targetName))
            {
                targetIP = await global::a.TargetAddressResolver.a(_resolver, tt);
                if (IpAddressChecks.A(targetIP))
                    throw new Exception("Cannot resolve " + targetName + ", check the target name.");
            }
            // With no interval given, the trace uses 2500 ms.
            var newColl = await CreateCollectorAsync(targetName, targetIP, tt, configId,
                TimeSpan.FromMilliseconds(traceInterval ?? 2500), agentId);

            // Seldevel persistence — apply after creation if requested.
            if (persistenceMode.HasValue)
            {
                // The byte is cast straight to SessionPersistenceMode and applied only after the
                // collector exists.
                var mode = (SessionPersistenceMode)persistenceMode.Value;
                await newColl.SetPersistenceModeAsync(mode);
            }
            return newColl;

        }

        public async Task<ICollector> CreateCollectorAsync(string TargetName, IPAddress targetIP,
            TargetInfo targetInfo,
            string configId,
            TimeSpan traceIntervalTimeSpan,
            long? agentId = null)
        {
            var ID = await _selfHostedPingServerService.CreateNewTraceAsync(targetInfo.B(), targetIP, targetInfo.b(), configId, traceIntervalTimeSpan, null, true);

            var ret = await _selfHostedPingServerService.GetCollectorByIDAsync(ID);
            // If no collector is found for the ID just created, the exception message includes
            // that ID.
            if (ret == null) throw new Exception("Failed to create new trace: " + ID);
            return ret;
        }

        public async Task<UserPermissionType> GetUserPermissionType()
        {
            // Edit otherwise requires a current user service that reports target management; if
            // that service is absent, the result is ViewOnly.
            if (_userManager == null) return UserPermissionType.Edit;

            if (_currentUserService != null && await _currentUserService.HasTargetManagement())
                return UserPermissionType.Edit;
            return UserPermissionType.ViewOnly;
        }

        public async Task<string> CreateNewTraceAsync(
            string targetName,
            string configId = null,
            double? traceInterval = null,
            long? agentId = null,
            byte? persistenceMode = null)
        {
            return (await CreateCollector(targetName, configId, traceInterval, agentId, persistenceMode)).B();
        }
    }
}
