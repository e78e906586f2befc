/*
 * Declares the asynchronous service contracts behind the web API: account sign-in and two-factor
 * enrollment, live share links and their history, settings and custom agent fields, exception
 * handling, and SignalR subscriptions. Most members return Task so implementations can await
 * storage or network work, while BuildUrl and HandleException are synchronous. IAccountService can
 * be handed a SignalR HubCallerContext. The registration service receives connection lifecycle
 * calls plus paired Register and Unregister methods keyed by a SignalR connection ID, so each
 * subscription a connection opens has a matching call to remove it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MetaUI;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Models;


namespace SharedWebAPI.Services
{
    [Obfuscation(ApplyToMembers = true)]
    public interface IAccountService
    {
        Task<ServiceUser> Login(LoginModel model);
        Task<bool> Logout();
        Task<ServiceUser> GetCurrentUser();

        Task<bool> ChangePassword(string currentPassword, string newPassword);
        Task UseHubContext(HubCallerContext context);
        Task DisableTwoFactorAuthentication();
        Task<TwoFactorVerificationResult> UseVerificationForTwoFactorEnrollment(string code);
        Task<TwoFactorEnrollmentInfo> GetTwoFactorEnrollmentInformation();
    }

    [Obfuscation(ApplyToMembers = true)]
    public interface IKVPValueEntry
    {
        /// <summary>
        /// One entry as listed by IKVPService.GetAllKeys, a key name paired with its stored string
        /// value.
        /// </summary>
        string Key { get; set; }
        string Value { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    public interface ILiveShareService
    {
        //Get 
        Task<IEnumerable<LiveShareLink>> GetAllLinks();
        Task<IEnumerable<LiveShareLink>> GetLinksForSummary(string summaryID);
        Task<LiveShareLink[]> GetLinksForIncident(string incidentId);
        Task<LiveShareLink> GetLink(string shareId);
        //Create
        Task<LiveShareLink> EditLink(string shareId, LiveShareLink editedLink);
        /// <summary>
        /// This overload also takes a cloud connect account ID and a CancellationToken, letting the
        /// caller abandon creation; the shorter overload takes neither.
        /// </summary>
        Task<LiveShareLink> CreateLink(LiveShareLink newLink, string cloudConnectAccountId, CancellationToken token);
        Task<LiveShareLink> CreateLink(LiveShareLink newLink);

        //Delete
        Task<LiveShareLink> DeleteLink(string shareId);

        //History managemnent
        Task<LiveShareHistory> AddLinkHistory(LiveShareHistory history);
        Task<IEnumerable<LiveShareHistory>> GetHistoryForLink(string shareId);

        string BuildUrl(LiveShareLink link);
    }

    [Obfuscation(ApplyToMembers = true)]
    public interface IExceptionHandlerService
    {
        void HandleException(Exception ex);
    }

    [Obfuscation(ApplyToMembers = true)]
    public interface ISettingsService
    {
        Task<MetaSettings> GetSettings();

        /// <summary>
        /// [FromBody] tells ASP.NET Core MVC to bind WebChanges from the request body when this
        /// contract is exposed as an action.
        /// </summary>
        Task<MetaSettings> SaveSettings([FromBody] WebChanges changes);
        Task<MetaSettings> CloneConfig(string configId, [FromBody] WebChanges changes);
        Task<MetaSettings> CreateNewConfig([FromBody] WebChanges changes);

        Task<IEnumerable<PacketGenInfoDTO>> GetPacketTypes();

        Task<IEnumerable<NetworkInterfaceDataDTO>> GetLocalNetworkInterfaces();

        Task<string> GetSettingsTraits();

        Task<CustomAgentFields> GetCustomAgentFields();

        Task<AddCustomFieldResponse> AddCustomField();

        Task<CustomAgentFields> SaveCustomAgentFields(CustomAgentField[] customFieldActions);
    }

    [Obfuscation(ApplyToMembers = true)]
    public interface ISignalRRegistrationService
    {
        Task RegisterForComments(string connectionId, string webSessionId);

        Task RegisterToSummaryTraceHops(string connectionId, string webSummaryId);

        Task RegisterForNewSamples(string connectionId, string session_host_id);

        Task UnregisterForComments(string connectionId, string webSessionId);
        Task UnregisterForSummaryTraceHops(string connectionId, string summaryId);

        Task UnregisterForNewSamples(string connectionId, string sessionId);

        Task RegisterForWisdom(string connectionId, string session_host_ID);

        Task UnregisterForWisdom(string connectionId, string session_host_ID);

        Task OnConnectedAsync(HubCallerContext context);

        /// <summary>
        /// Mirrors Hub.OnDisconnectedAsync, whose exception argument is null when the connection
        /// closed without error, and adds the caller's context.
        /// </summary>
        Task OnDisconnectedAsync(HubCallerContext context, Exception ex);
    }

}
