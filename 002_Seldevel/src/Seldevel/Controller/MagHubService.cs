/*
 * Holds the state of a partial service class: the Magneto and Sentinel client references, readonly
 * collaborators such as setting storage, a DNS resolver and an HTTP client, and a set of private
 * delegate fields. Most of those delegate fields back public events whose add and remove accessors
 * route through AddHandler and RemoveHandler. Those two helpers update a backing field with a
 * compare-and-swap loop rather than a lock, so handlers subscribed or removed at the same time
 * from different threads are not lost.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MagHubClient;
using MagHubShared;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using MagHubShared.Data_Transfer_Objects;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.SessionSyncState;
using Seldevel.ExceptionManagement;
using CacheEntries;
using Collector;
using DataCollection;
using Events2;

// ReSharper disable InconsistentlySynchronizedField
namespace Seldevel.Controller
{
	[System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
	public partial class MagHubService : IDisposable
	{
		#region Fields

		private MagnetoClient _magnetoClient;

		private System.Func<long, CollectorService> collectorByHubSessionIdGetter;

		/// <summary>
		/// Unlike the handlers below, this is a public field and not an event, so assigning it
		/// replaces any previous getter instead of adding to it.
		/// </summary>
		public System.Func<IClientInfo> ClientDetailsGetter;

		private MagnetoClientChangedHandler magnetoClientChanged;
		private Action<Exception> contextException;
		private Action<Exception> logSilentException;
		private Action<StreamConnectionResult, MagnetoClient> magnetoConnectionRejected;
		private Action<StreamConnectionResult, SentinelClient> connectionRejectedHandler;
		private Action newMagnetoConfigured;
		private Action magnetoConnectionEstablished;
		private Func<SentinelClient, Task> sentinelConnectionEstablishedAsync;
		private Action<SentinelDeletedMessage> sentinelClientDeleted;
		private Func<SentinelSessionSyncState[], Task> sentinelSessionSyncStatesUpdatedAsync;
		private Func<SessionDataReceivedAckMessage, Task> sentinelClientSessionsDataAckedAsync;
		private Func<SessionDeletedMessage, Task> sessionDeletedMessageAsync;
		private Action<SentinelSupportTicketMessage> sentinelSupportTicketMessageHandler;
		private Action<string, byte[]> updateClientVersionHandler;
		private Action<SentinelDeletedMessage> magnetoClientSentinelDeleted;
		private MagnetoClientConnectionChangedHandler magnetoClientConnectionChanged;
		private SentinelClientConnectionChangedHandler sentinelClientConnectionChanged;
		private Action<BetaEndedMessage> betaEndedHandler;
		private Action notificationHandler;
		private SentinelOfflineNotificationHandler clientStateChanged;
		private ClientDeactivationHandler deactivateClientHandler;
		private MagnetoSentinelOnlineStatusChangedHandler magnetoSentinelOnlineStatusChanged;
		private Action<LndRequestMessage> lndRequestHandler;
		private Action<LndStopMessage> lndStopHandler;
		private Action<AdminSessionAppropriationMessage> adminSessionAppropriationHandler;
		private Action<LndDataMessage> lndDataFromSentinelHandler;
		private Func<string, Task> requestAsync;

		#endregion

		#region Events

		/// <summary>
		/// Each event below has explicit accessors, so the compiler generates no backing field; the
		/// private delegate field named in the accessor holds the subscriptions.
		/// </summary>
		public event MagnetoClientChangedHandler MagnetoClientChanged
		{
			add { AddHandler(ref magnetoClientChanged, value); }
			remove { RemoveHandler(ref magnetoClientChanged, value); }
		}

		public event Action<Exception> ContextException
		{
			add { AddHandler(ref contextException, value); }
			remove { RemoveHandler(ref contextException, value); }
		}
		public event Action<Exception> LogSilentException
		{
			add { AddHandler(ref logSilentException, value); }
			remove { RemoveHandler(ref logSilentException, value); }
		}

		public event Action<StreamConnectionResult, MagnetoClient> MagnetoConnectionRejected
		{
			add { AddHandler(ref magnetoConnectionRejected, value); }
			remove { RemoveHandler(ref magnetoConnectionRejected, value); }
		}
		public event Action<StreamConnectionResult, SentinelClient> SentinelConnectionRejected
		{
			// The backing field name here does not follow the event name;
			// SentinelConnectionRejected subscribers are stored in connectionRejectedHandler.
			add { AddHandler(ref connectionRejectedHandler, value); }
			remove { RemoveHandler(ref connectionRejectedHandler, value); }
		}

		public event Action NewMagnetoConfigured
		{
			add { AddHandler(ref newMagnetoConfigured, value); }
			remove { RemoveHandler(ref newMagnetoConfigured, value); }
		}
		public event Action MagnetoConnectionEstablished
		{
			add { AddHandler(ref magnetoConnectionEstablished, value); }
			remove { RemoveHandler(ref magnetoConnectionEstablished, value); }
		}

		/// <summary>
		/// Event fires when a Sentinel has connected to MagHub.
		/// </summary>
		public event Func<SentinelClient, Task> SentinelConnectionEstablishedAsync
		{
			add { AddHandler(ref sentinelConnectionEstablishedAsync, value); }
			remove { RemoveHandler(ref sentinelConnectionEstablishedAsync, value); }
		}

		public event Action<SentinelDeletedMessage> SentinelClientDeleted
		{
			add { AddHandler(ref sentinelClientDeleted, value); }
			remove { RemoveHandler(ref sentinelClientDeleted, value); }
		}
		public event Func<SentinelSessionSyncState[], Task> SentinelSessionSyncStatesUpdatedAsync
		{
			add { AddHandler(ref sentinelSessionSyncStatesUpdatedAsync, value); }
			remove { RemoveHandler(ref sentinelSessionSyncStatesUpdatedAsync, value); }
		}

		public event Func<SessionDataReceivedAckMessage, Task> SentinelClientSessionsDataAckedAsync
		{
			add { AddHandler(ref sentinelClientSessionsDataAckedAsync, value); }
			remove { RemoveHandler(ref sentinelClientSessionsDataAckedAsync, value); }
		}
		public event Func<SessionDeletedMessage, Task> SessionDeletedMessageAsync
		{
			add { AddHandler(ref sessionDeletedMessageAsync, value); }
			remove { RemoveHandler(ref sessionDeletedMessageAsync, value); }
		}
		public event Action<SentinelSupportTicketMessage> SentinelSupportTicketMessage
		{
			add { AddHandler(ref sentinelSupportTicketMessageHandler, value); }
			remove { RemoveHandler(ref sentinelSupportTicketMessageHandler, value); }
		}

		public event Action<string, byte[]> UpdateClientVersionEvent
		{
			add { AddHandler(ref updateClientVersionHandler, value); }
			remove { RemoveHandler(ref updateClientVersionHandler, value); }
		}

		public event Action<SentinelDeletedMessage> MagnetoClientSentinelDeleted
		{
			add { AddHandler(ref magnetoClientSentinelDeleted, value); }
			remove { RemoveHandler(ref magnetoClientSentinelDeleted, value); }
		}
		
		public event MagnetoClientConnectionChangedHandler MagnetoClientConnectionChanged
		{
			add { AddHandler(ref magnetoClientConnectionChanged, value); }
			remove { RemoveHandler(ref magnetoClientConnectionChanged, value); }
		}
		public event SentinelClientConnectionChangedHandler SentinelClientConnectionChanged
		{
			add { AddHandler(ref sentinelClientConnectionChanged, value); }
			remove { RemoveHandler(ref sentinelClientConnectionChanged, value); }
		}

		/// <summary>
		/// T is constrained only to class, so the value is cast through object before it can be
		/// treated as a Delegate; every field passed in backs an event, so it is always a delegate
		/// type. Delegates are immutable, so Combine builds a new invocation list and the field
		/// changes only through CompareExchange.
		/// </summary>
		private static void AddHandler<T>(ref T field, T value) where T : class
		{
			T current = field;
			T previous;
			do
			{
				previous = current;
				T combined = (T)(object)Delegate.Combine((Delegate)(object)previous, (Delegate)(object)value);
				// The combined list is stored only if the field still holds the value it was built
				// from. Example: the field is null and A is added, so Combine(null, A) gives A. If
				// another thread stored B first, CompareExchange returns B, which differs from
				// null, so the loop retries with B and stores B+A.
				current = Interlocked.CompareExchange(ref field, combined, previous);
			} while (current != previous);
		}

		/// <summary>
		/// This uses the same compare-and-swap retry loop as AddHandler, with Delegate.Remove in
		/// place of Combine.
		/// </summary>
		private static void RemoveHandler<T>(ref T field, T value) where T : class
		{
			T current = field;
			T previous;
			do
			{
				previous = current;
				// Remove drops the last occurrence of value's invocation list. If value is absent,
				// previous comes back unchanged and the same reference is written. Removing the
				// only handler leaves null, so whoever reads the field must allow for null.
				T removed = (T)(object)Delegate.Remove((Delegate)(object)previous, (Delegate)(object)value);
				current = Interlocked.CompareExchange(ref field, removed, previous);
			} while (current != previous);
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Readonly fields can only be set in a constructor or initializer, so these collaborators
		/// stay fixed for the object's lifetime.
		/// </summary>
		private readonly SettingStorage _settingStorage;
		/// <summary>
		/// This field has the same type as _settingStorage but is a separate field, so the two must
		/// not be swapped.
		/// </summary>
		private readonly SettingStorage _sentinelSettingStorage;
		private readonly CollectorOpenHandler _createNewTraceDelegateAsync;
		private readonly SidekickTargetLookupDelegate _sidekickTargetLookupDelegate;
		private readonly Func<string, CancellationToken, Task<CerebroSessionSyncRequest[]>> _getRegisteredSessionSyncStates;
		private readonly RemoteRequestHandler _sessionRecoveryDelegateAsync;
		private readonly SessionSyncHandler _initializeSentinelCollectorDelegate;

		private readonly List<PacketGenInfo> _packetGenInfos;

		private readonly SettingSaveThrottler _magHubSettingSaveThrottler;
		private readonly DnsResolver _dnsResolver;
		private readonly System.Net.Http.HttpClient _httpClient;

		#endregion

		#region Client stuff

		private SentinelClient _sentinelClient;


		#endregion

		#region Client to MagHub calls

		/// <summary>
		/// Public const strings are copied into every assembly that references them at compile
		/// time, so changing one means rebuilding those callers.
		/// </summary>
		public const string MANAGE_CLOUDCONNECT_URL = "https://cloud.example/agents/";
		public const string CLOUDCONNECT_URL = "https://connect.example/";

		/// <summary>
		/// This is built by concatenating two constants, so it is itself a compile-time constant
		/// and follows any change to CLOUDCONNECT_URL.
		/// </summary>
		public const string MAGHUB_REPORT_EXCEPTION_URL = CLOUDCONNECT_URL + "ExceptionReport";

		/// <summary>
		/// This field and the two below have no event accessors, so AddHandler and RemoveHandler
		/// never touch them; each holds a single delegate that is assigned directly.
		/// </summary>
		private Func<Exception, ExceptionBundle> createBundleFromExceptionFunc;

		private Func<string, Task> loadUptoDateEntitiesHandler;

		private Func<Task> reconnectAsync;

		/// <summary>
		/// This flag records whether the IDisposable instance has already been disposed.
		/// </summary>
		private bool isDisposed;

		#endregion
	}
}
