// Written for the build (not a first-commit part): the members the data service's parts call on
// themselves and none of them defines.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using Targets;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        /// <summary>The last update sent for each web ID.</summary>
        private static readonly ConcurrentDictionary<string, WebUpdate> _previousUpdates = new ConcurrentDictionary<string, WebUpdate>();

        /// <summary>A host of a trace as the web client shows it.</summary>
        private HostDTO GetClientHostDataDTO(RuntimeHost host)
        {
            return new HostDTO
            {
                ID = new EntityId(host.Collector.SessionID, host.HostID).ToIdString(),
                HostID = host.HostID,
                Name = host.PreferredName,
                IPAddress = host.IPAddress?.ToString(),
                IsFinalHop = host.IsFinalHop,
            };
        }

        /// <summary>
        /// The trace whose target host this is, as the web client lists it; with
        /// <paramref name="includeConfiguration"/> its configuration, with
        /// <paramref name="finalHopOnly"/> marked as tracing its final hop only.
        /// </summary>
        private TargetDTO GetClientTargetDTO(IHost targetHost, bool includeConfiguration, bool finalHopOnly)
        {
            ICollector collector = _selfHostedPingServerService.FindCollectorOfHost(targetHost);
            var dto = new TargetDTO
            {
                Name = targetHost?.PreferredName,
                IPAddress = targetHost?.IPAddress?.ToString(),
                FinalHopOnly = finalHopOnly,
            };
            if (collector != null)
            {
                dto.ID = collector.SessionID;
                dto.Name = collector.GetOriginalTargetWithAlias();
                dto.TraceInterval = collector.GetTraceInterval().TotalSeconds;
                dto.IsRunning = collector.GetStatus() == CollectorStatus.Running;
                dto.FinalHopOnly = finalHopOnly || !collector.IsTracingToFullRoute();
                if (includeConfiguration)
                    dto.ConfigurationID = collector.GetConfigurationID();
            }
            return dto;
        }

        /// <summary>Sets a property of <paramref name="target"/> (named by <paramref name="key"/>) from its text.</summary>
        private static void UpdatePropertyValueFromStringValue(object target, string key, string value)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            PropertyInfo property = target.GetType().GetProperty(key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null || !property.CanWrite)
                throw new ArgumentException("The host has no value " + key, nameof(key));

            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object converted;
            if (value == null)
                converted = null;
            else if (type == typeof(string))
                converted = value;
            else if (type == typeof(IPAddress))
                converted = IPAddress.Parse(value);
            else if (type.IsEnum)
                converted = Enum.Parse(type, value, true);
            else
                converted = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            property.SetValue(target, converted);
        }

        /// <summary>True when a summary's description is an e-mail address (not yet marked as one).</summary>
        private static bool IsValidSummaryEmail(string description)
        {
            if (string.IsNullOrWhiteSpace(description) || description.StartsWith(WebConstants.EMAIL_KEYWORD, StringComparison.Ordinal))
                return false;
            try
            {
                var address = new System.Net.Mail.MailAddress(description.Trim());
                return address.Address == description.Trim();
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>The caller's permission on the session a web ID (session or session and host) names.</summary>
        private async Task<UserPermissionType> UserPermission(string resourcePath)
        {
            if (_context == null || _currentUserService == null)
                return UserPermissionType.Edit;
            string email = await _currentUserService.GetCurrentUserEmailAsync();
            return await _context.GetUserPermissionLevel(email, EntityId.A(resourcePath).A());
        }
    }
}
