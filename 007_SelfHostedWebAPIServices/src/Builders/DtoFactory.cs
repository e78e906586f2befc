using System.Collections.Generic;
using System.Linq;
using App.Common;
using Seldevel.Controller;
using Seldevel.Model;
using SharedWebAPI.Models;
using Targets;

namespace Builders
{
    /// <summary>Builds the web grid's rows and details from the application's grid rows (GridRow) and column definitions.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class DtoFactory
    {
        /// <summary>A grid row of the host in the collector, at the hop given (0 for a summary row), with its statistics.</summary>
        public static GridRow CreateGridRow(ICollector collector, IHost host, int hop, IRouteHostStat stat)
        {
            var row = new GridRow(hop);
            row.A(collector);
            bool isTarget = collector.GetTargetHost()?.HostID == host.HostID;
            row.UpdateHost((ushort)hop, isTarget, host);
            if (stat != null)
                row.UpdateStat(stat);
            return row;
        }

        /// <summary>The web row of a grid row: each column's text under the column's name.</summary>
        public static TraceGraphRowDTO CreateRowDTO(GridRow row, IList<ColumnDef> columnDefs)
        {
            IHost host = row.GetHost();
            var dto = new TraceGraphRowDTO
            {
                ID = row.GetID(),
                HostID = host?.HostID ?? 0,
                Hop = row.GetHopNumber(),
                Name = host?.PreferredName,
                IPAddress = row.IpAddressText(),
            };
            foreach (ColumnDef column in columnDefs ?? new List<ColumnDef>())
            {
                if (!string.IsNullOrEmpty(column?.Name))
                    dto.Values[column.Name] = column.GetDisplayText(row);
            }
            return dto;
        }

        /// <summary>The details of a target's grid.</summary>
        public static TargetDetailsDTO CreateTargetDetails(ICollector collector)
        {
            IHost target = collector.GetTargetHost();
            Seldevel.Common.IDateTimeRange temporals = collector.GetDataTemporals();
            return new TargetDetailsDTO
            {
                SessionID = collector.SessionID,
                TargetName = collector.GetOriginalTargetWithAlias(),
                TargetIP = target?.IPAddress?.ToString(),
                ConfigurationID = collector.GetConfigurationID(),
                ConfigurationName = collector.GetConfigurationName(),
                TraceInterval = collector.GetTraceInterval().TotalSeconds,
                IsRunning = collector.GetStatus() == CollectorStatus.Running,
                SentinelId = collector.SentinelID,
                TraceStart = temporals?.Start,
                TraceEnd = temporals?.End,
                ListType = ListType.Target,
            };
        }

        /// <summary>The web ID of a grid row: its session and host.</summary>
        public static string GetID(this GridRow row)
        {
            ICollector collector = row.Collector();
            IHost host = row.GetHost();
            return new EntityId(collector?.SessionID, host?.HostID).ToIdString();
        }

        /// <summary>The statistics of each host asked for, in order.</summary>
        public static IRouteHostStat[] GetTargets(this IRouteHostStats stats) => stats?.Stats ?? new IRouteHostStat[0];

        /// <summary>The host IDs of the route (or, when the stats are not of a route, of the hosts they hold).</summary>
        public static int[] GetAllHostIDs(this IRouteHostStats stats)
        {
            if (stats == null)
                return new int[0];
            return stats.RouteHosts ?? (stats.Stats ?? new IRouteHostStat[0]).Select(s => s.HostID).ToArray();
        }
    }
}
