/*
 * A SignalR hub for signed-in clients. Each hub method first binds the account service to the
 * caller's context, then passes the request on to the web data service or the registration
 * service. The long-running Start methods do their work on background tasks, each with its own
 * dependency-injection scope. Each such task registers a cancellation source in a process-wide
 * dictionary, keyed by connection ID and then by a task ID that the client supplies. Results go
 * back to the client as gzip-compressed MessagePack bytes on named client callbacks.
 * CancelAsyncTask and disconnection use the same dictionary to stop work, and failures are turned
 * into a status and message and sent on a matching error callback.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SharedWebAPI;
using SharedWebAPI.Database;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.ExceptionManagement;
using static SharedWebAPI.MainStructures;
using System.IO;
using System.IO.Compression;
using MessagePack;
using Seldevel;

namespace SharedWebAPI.Hubs {
	[Obfuscation(ApplyToMembers = true)]
	[Authorize]
	public class SharedSignalRHub : Hub {
		/// <summary>
		/// The object sent on the error callbacks. status holds an exception's HResult unless
		/// createSignalRSendableException replaces it with 404 or 401, and message joins the
		/// messages of all inner exceptions with newlines.
		/// </summary>
		public class SignalRReturnableException {
			public int status { get; set; }
			public string message { get; set; }
		}

		/// <summary>
		/// Maps each connection ID to that connection's running tasks, keyed by task ID. It is
		/// static because SignalR creates a new hub instance for each invocation, so an instance
		/// field would not last from one call to the next. An entry is created on connect or on the
		/// first lookup, and removed on disconnect.
		/// </summary>
		private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, CancellationTokenSource>> _allActiveTasks = new ConcurrentDictionary<string, ConcurrentDictionary<string, CancellationTokenSource>>();

		protected readonly ISignalRRegistrationService _eventRegistrationService;
		private readonly IWebDataService _webDataService;
		protected readonly IAccountService _accountService;
		/// <summary>
		/// Used only to create the scopes that the background tasks in the Start methods resolve
		/// their own services from.
		/// </summary>
		protected readonly IServiceProvider _serviceProvider;
		protected readonly ILogger<SharedSignalRHub> _logger;

		public SharedSignalRHub(ISignalRRegistrationService eventRegistrationService, IWebDataService webDataService, IAccountService accountService, IServiceProvider serviceProvider, ILogger<SharedSignalRHub> logger) {
			_eventRegistrationService = eventRegistrationService;
			_webDataService = webDataService;
			_accountService = accountService;
			_serviceProvider = serviceProvider;
			_logger = logger;
		}
		
		/// <summary>
		/// Every public method calls this before using a service, so the scoped account service
		/// works with this call's connection and user.
		/// </summary>
		protected async Task PopulateDepedendenciesWithContext() {
			await _accountService.UseHubContext(Context);
		}
		/// <summary>
		/// Each register/unregister pair silently ignores a null or empty ID. Otherwise it passes
		/// the caller's connection ID and the given ID on to the registration service.
		/// </summary>
		public async Task RegisterForChangesToSummary(string summaryID) {
			await PopulateDepedendenciesWithContext();
			if (!string.IsNullOrEmpty(summaryID)) await _eventRegistrationService.RegisterToSummaryTraceHops(Context.ConnectionId, summaryID);
		}
		public async Task UnregisterForChangesToSummary(string summaryID) {
			await PopulateDepedendenciesWithContext();
			if (!string.IsNullOrEmpty(summaryID)) await _eventRegistrationService.UnregisterForSummaryTraceHops(Context.ConnectionId, summaryID);
		}
		public async Task RegisterForNewSamples(string session_host_ID) {
			await PopulateDepedendenciesWithContext();
			if (!string.IsNullOrEmpty(session_host_ID)) await _eventRegistrationService.RegisterForNewSamples(Context.ConnectionId, session_host_ID);
		}
		public async Task UnregisterForNewSamples(string session_host_id) {
			await PopulateDepedendenciesWithContext();
			if (!string.IsNullOrEmpty(session_host_id)) await _eventRegistrationService.UnregisterForNewSamples(Context.ConnectionId, session_host_id);
		}
		
		public async Task RegisterForComments(string session_host_ID) {
			await PopulateDepedendenciesWithContext();
			if (!string.IsNullOrEmpty(session_host_ID)) await _eventRegistrationService.RegisterForComments(Context.ConnectionId, session_host_ID);
		}
		public async Task UnregisterForComments(string session_host_id) {
			await PopulateDepedendenciesWithContext();
			if (!string.IsNullOrEmpty(session_host_id)) await _eventRegistrationService.UnregisterForComments(Context.ConnectionId, session_host_id);
		}

		/// <summary>
		/// GetOrAdd means the lookup never fails: a connection with no entry gets an empty
		/// dictionary, including one whose entry was already removed by OnDisconnectedAsync.
		/// </summary>
		private ConcurrentDictionary<string, CancellationTokenSource> GetActiveTaskList(string connectionId) {
			return _allActiveTasks.GetOrAdd(connectionId, key => {
				return new ConcurrentDictionary<string, CancellationTokenSource>();
			});
		}

		public override async Task OnConnectedAsync() {
			// AddOrUpdate keeps any existing dictionary as it is. A second call, such as the one
			// from SetSessionStartValues, therefore keeps the tasks already registered for this
			// connection.
			_allActiveTasks.AddOrUpdate(Context.ConnectionId, key => {
				return new ConcurrentDictionary<string, CancellationTokenSource>();
			}, (key, value) => {
				return value;
			});
			await PopulateDepedendenciesWithContext();

			await _eventRegistrationService.OnConnectedAsync(Context);

			await base.OnConnectedAsync();
		}

		public override async Task OnDisconnectedAsync(Exception exception) {
			await PopulateDepedendenciesWithContext();

			await _eventRegistrationService.OnDisconnectedAsync(Context, exception);

			// Runs after the registration service is told of the disconnect. Every cancellation
			// source still listed for the connection is cancelled. The tasks' finally blocks then
			// call TryRemove on the dictionary they captured earlier, which is now detached, so no
			// entry is recreated.
			if (_allActiveTasks.TryRemove(Context.ConnectionId, out var taskList)) {
				foreach (var task in taskList) {
					task.Value.Cancel();
				}
			}

			await base.OnDisconnectedAsync(exception);
		}

		/// <summary>
		/// Inline counterpart of StartGetDataPointBuckets. The result comes back uncompressed in
		/// the invocation response, and no cancellation token is passed, so CancelAsyncTask cannot
		/// stop it.
		/// </summary>
		public async Task<DataPointBucketResult> DataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter, bool allowLowResolution = false) {
			await PopulateDepedendenciesWithContext();

			return await _webDataService.DataPointBuckets(targetId, startTime, endTime, periodSeconds, includeJitter, allowLowResolution);
		}

		/// <summary>
		/// The contractless resolver serializes DTOs that carry no MessagePack attributes. The gzip
		/// stream is opened with leaveOpen true, so disposing it writes the gzip trailer while the
		/// memory stream stays usable for ToArray. Clients must gunzip the bytes and then decode
		/// them as MessagePack.
		/// </summary>
		private async Task<byte[]> BinaryCompressMessagePackDTO<T>(T dto) {
			byte[] serializedBytes;
			using(MemoryStream rawStream = new MemoryStream()) {
				using(GZipStream gzipStream = new GZipStream(rawStream, CompressionMode.Compress, true)) {
					await MessagePackSerializer.SerializeAsync(gzipStream, dto, MessagePack.Resolvers.ContractlessStandardResolver.Instance);
				} // flush / close the gzip  stream so the stream read later is finalized correctly
				serializedBytes = rawStream.ToArray();
			}
			return serializedBytes;
		}

		/// <summary>
		/// Returns the caller's taskId at once. The result arrives later on the "DataPointBucket"
		/// callback, tagged with that taskId, or on "DataPointBucketError". A new scope is created
		/// because the background task outlives this invocation; the task's finally block disposes
		/// the scope.
		/// </summary>
		public async Task<string> StartGetDataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter, string taskId, bool allowLowResolution = false) {
			string connectionId = Context.ConnectionId;
			var scope = _serviceProvider.CreateScope();
			IWebDataService webDataService = scope.ServiceProvider.GetRequiredService<IWebDataService>();
			IAccountService accountService = scope.ServiceProvider.GetRequiredService<IAccountService>();
			// The connection ID and Clients are copied into locals so the background lambda does
			// not reach into hub members after the invocation returns.
			IHubCallerClients clients = Clients;

			await accountService.UseHubContext(Context);

			// Fire-and-forget: the task is discarded. The continuation logs only if the lambda
			// itself faults, which the inner catch blocks normally prevent.
			_ = Task.Run(async () => {
				using(CancellationTokenSource taskCancelTokenSouce = new CancellationTokenSource()) {
					var conTaskList = GetActiveTaskList(connectionId);
					// If the taskId is already in use on this connection, TryAdd returns false and
					// the first registration stays in place.
					conTaskList.TryAdd(taskId, taskCancelTokenSouce);

					try {
						DataPointBucketResult result = await webDataService.DataPointBuckets(targetId, startTime, endTime, periodSeconds, includeJitter, allowLowResolution, taskCancelTokenSouce.Token);

						byte[] serializedBytes = await BinaryCompressMessagePackDTO(result);

						await clients.Client(connectionId).SendAsync("DataPointBucket", taskId, serializedBytes);
					} catch(OperationCanceledException) {

					} catch(Exception ex) {
						// Cancellation is swallowed with no callback, so a cancelled request gets
						// no reply. Any other error is logged and then reported to the client.
						_logger.LogError(ex, "Failed to get get buckets for object ID {targetId}", targetId);

						await clients.Client(connectionId).SendAsync("DataPointBucketError", taskId, createSignalRSendableException(ex));
					} finally {
						// Runs on every path, including cancellation, so the task entry and the
						// scope never outlive the work.
						conTaskList.TryRemove(taskId, out var removeToken);
						scope.Dispose();
					}
				}
			}).ContinueWith(t => {
				_logger.LogError(t.Exception, "shouldn't be here, need to nest task with exception inside discard task");
			}, TaskContinuationOptions.OnlyOnFaulted);

			return taskId;
		}

		/// <summary>
		/// Cancels by the taskId the client supplied. An unknown or already finished ID does
		/// nothing. Only the calling connection's tasks are searched, so a client can cancel only
		/// its own tasks.
		/// </summary>
		public Task CancelAsyncTask(string taskId) {
			if(GetActiveTaskList(Context.ConnectionId).TryGetValue(taskId, out var cts)) {
				cts.Cancel();
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// ToArray turns the service's sequence into an array for the response.
		/// </summary>
		public async Task<CommentDTO[]> GetComments(string targetId, DateTime startTime, DateTime endTime) {
			await PopulateDepedendenciesWithContext();

			return (await _webDataService.GetCommentsForSession(targetId, startTime, endTime)).ToArray();
		}


		public async Task<ColumnDefDTO[]> ColumnDefs(string uniqueID) {
			await PopulateDepedendenciesWithContext();

			return _webDataService.GetColumnDefs(uniqueID);
		}
		
		/// <summary>
		/// Inline variant. The server makes its own GUID task ID, which is never returned, so the
		/// source can be cancelled only by disconnection and not by CancelAsyncTask. The finally
		/// block removes the entry before the using block disposes the source.
		/// </summary>
		public async Task<TraceGraphRowsDTO> TraceGraphRows(IRowUpdateRequest[] requests, string[] columnNames, 
			ListType listType, string uniqueID) {

			await PopulateDepedendenciesWithContext();

			var conTaskList = GetActiveTaskList(Context.ConnectionId);

			Guid taskGuid = Guid.NewGuid();
			string taskId = taskGuid.ToString();

			using(CancellationTokenSource taskCancelTokenSouce = new CancellationTokenSource()) {
				conTaskList.TryAdd(taskId, taskCancelTokenSouce);
				try {
					var rowsDTO = await _webDataService.BuildTraceGraphRowsDTO(requests, columnNames, listType, uniqueID, taskCancelTokenSouce.Token);

					return rowsDTO;
				} finally {
					conTaskList.TryRemove(taskId, out var token);
				}
			}
		}
		/// <summary>
		/// Example: an AggregateException whose inner exceptions are a NotFoundException and then
		/// another exception. The first sets status to its HResult, then to 404; the second leaves
		/// 404 in place because status is no longer 0. The message becomes both messages joined by
		/// a newline. A later Unauthorized or NotFound exception overrides an earlier status. A
		/// single exception that is not an aggregate keeps its own HResult unless it maps to 404 or
		/// 401.
		/// </summary>
		protected SignalRReturnableException createSignalRSendableException(Exception ex) {
			IEnumerable<Exception> ExceptionsToIterateThrough;
			if(ex is AggregateException aggrEx) {
				ExceptionsToIterateThrough = aggrEx.InnerExceptions;
			} else {
				ExceptionsToIterateThrough = new List<Exception>() { ex };
			}

			SignalRReturnableException returnException = new SignalRReturnableException();
			foreach(var exception in ExceptionsToIterateThrough) {
				if(returnException.status == 0) returnException.status = exception.HResult;
				if(exception is NotFoundException) {
					returnException.status = 404;
				} else if(exception is UnauthorizedException) {
					returnException.status = 401;
				}

				if(!string.IsNullOrEmpty(returnException.message)) {
					returnException.message += $"{Environment.NewLine}{exception.Message}";
				} else returnException.message = exception.Message;
			}
			return returnException;
		}

		/// <summary>
		/// Like the batched version below, but always sends the whole result as one message on the
		/// "TraceGraphRows" callback.
		/// </summary>
		public string StartGetTraceGraphRows(IRowUpdateRequest[] requests, string[] columnNames,
			ListType listType, string uniqueID, string taskId) {
			
			var scope = _serviceProvider.CreateScope();
			string connectionId = Context.ConnectionId;
			IWebDataService webDataService = scope.ServiceProvider.GetRequiredService<IWebDataService>();
			IAccountService accountService = scope.ServiceProvider.GetRequiredService<IAccountService>();
			IHubCallerClients clients = Clients;

			accountService.UseHubContext(Context);

			_ = Task.Run(async () => {
				using(CancellationTokenSource taskCancelTokenSouce = new CancellationTokenSource()) {
					var conTaskList = GetActiveTaskList(connectionId);
					conTaskList.TryAdd(taskId, taskCancelTokenSouce);
					try {
						var rowsDTO = await webDataService.BuildTraceGraphRowsDTO(requests, columnNames, listType, uniqueID, taskCancelTokenSouce.Token);

						byte[] serializedBytes = await BinaryCompressMessagePackDTO(rowsDTO);

						// Checked after serialization, so a cancel that arrives once the build has
						// finished still stops the send. The token passed to SendAsync can also
						// end a send already in progress, which lands in the
						// OperationCanceledException catch.
						if(taskCancelTokenSouce.Token.IsCancellationRequested) return;

						await clients.Client(connectionId).SendAsync("TraceGraphRows", taskId, serializedBytes, taskCancelTokenSouce.Token);
					} catch (OperationCanceledException) {

					} catch(Exception ex) {
						_logger.LogError(ex, "Failed to obtain trace graph, object ID: {id}", uniqueID);

						await clients.Client(connectionId).SendAsync("TraceGraphRowsError", taskId, createSignalRSendableException(ex));
					} finally {
						conTaskList.TryRemove(taskId, out var token);
						scope.Dispose();
					}
				}
			}).ContinueWith(t => {
				_logger.LogError(t.Exception, "Really shouldn't be here: need to nest task inside discard");
			}, TaskContinuationOptions.OnlyOnFaulted);

			return taskId;
		}
		
		/// <summary>
		/// Builds the rows once. Results of more than 100 rows are sent as several "TraceGraphRows"
		/// messages, all tagged with the same taskId.
		/// </summary>
		public async Task<string> StartGetTraceGraphRowsBatchedResponse(IRowUpdateRequest[] requests, string[] columnNames,
			ListType listType, string uniqueID, string taskId) {

			string connectionId = Context.ConnectionId;
			var scope = _serviceProvider.CreateScope();
			IWebDataService webDataService = scope.ServiceProvider.GetRequiredService<IWebDataService>();
			IAccountService accountService = scope.ServiceProvider.GetRequiredService<IAccountService>();
			IHubCallerClients clients = Clients;

			await accountService.UseHubContext(Context);

			_ = Task.Run(async () => {
				using(CancellationTokenSource taskCancelTokenSouce = new CancellationTokenSource()) {
					var conTaskList = GetActiveTaskList(connectionId);
					conTaskList.TryAdd(taskId, taskCancelTokenSouce);
					try {
						var rowsDTO = await webDataService.BuildTraceGraphRowsDTO(requests, columnNames, listType, uniqueID, taskCancelTokenSouce.Token);

						if(taskCancelTokenSouce.Token.IsCancellationRequested) return;

						// Example: 250 rows gives totalPages = ceil(250 / 100) = 3, sent as pages
						// 1, 2 and 3 holding 100, 100 and 50 rows. Every page repeats Details, the
						// speed limits, GraphScale and UniqueID. Exactly 100 rows takes the
						// single-message branch instead.
						int graphRowChunkSize = 100;
						if((rowsDTO.Rows?.Length ?? 0) > graphRowChunkSize) {
							int totalPages = (int)Math.Ceiling(((float)(rowsDTO.Rows?.Length ?? 0) / (float)graphRowChunkSize));

							List<TraceGraphRowDTO> rows = rowsDTO.Rows?.ToList() ?? new List<TraceGraphRowDTO>(); // will complain if trying to split null'd array

							int pageOfRows = 0;
							// Cancellation is checked between pages, so cancelling stops later
							// pages while those already sent stay with the client.
							while(rows.Any() && !taskCancelTokenSouce.Token.IsCancellationRequested) {
								pageOfRows++;
								var chunk = rows.Take(graphRowChunkSize);
								TraceGraphRowsDTO dto = new TraceGraphRowsDTO() {
									Rows = chunk.ToArray(),
									Details = rowsDTO.Details,
									BadSpeed = rowsDTO.BadSpeed,
									GraphScale = rowsDTO.GraphScale,
									WarningSpeed = rowsDTO.WarningSpeed,
									
									TotalPages = totalPages,
									PageNumber = pageOfRows,
									UniqueID = rowsDTO.UniqueID,
								};
								
								byte[] serializedBytes = await BinaryCompressMessagePackDTO(dto);

								await clients.Client(connectionId).SendAsync("TraceGraphRows", taskId, serializedBytes);

								// Rebuilds the remaining list without the page just sent. The loop
								// ends when the list is empty.
								rows = rows.Skip(graphRowChunkSize).ToList();
							}
						} else {
							byte[] serializedBytes = await BinaryCompressMessagePackDTO(rowsDTO);

							await clients.Client(connectionId).SendAsync("TraceGraphRows", taskId, serializedBytes);
						}
					} catch(OperationCanceledException) {

					} catch(Exception ex) {
						_logger.LogError(ex, "Failed to obtain trace graph, object ID: {id}", uniqueID);

						await clients.Client(connectionId).SendAsync("TraceGraphRowsError", taskId, createSignalRSendableException(ex));
					} finally {
						scope.Dispose();
						conTaskList.TryRemove(taskId, out var token);
					}
				}
			}).ContinueWith(t => {
				_logger.LogError(t.Exception, "Really shouldn't be here: need to nest task inside discard");
			}, TaskContinuationOptions.OnlyOnFaulted);

			return taskId;
		}


		public async Task<string> StartTrace(
			string target,
			string configId,
			int? traceInterval,
			long? agentID) {

			await PopulateDepedendenciesWithContext();

			return await _webDataService.CreateNewTrace(target, configId, traceInterval, agentID);
		}
		
		public async Task<string> ResetAndRestart(string webId) {
			await PopulateDepedendenciesWithContext();
			return await _webDataService.ResetAndRestart(webId);
		}
		public async Task ResetAndRestartForSummary(string[] webIds, string summaryId) {
			await PopulateDepedendenciesWithContext();
			await _webDataService.ResetAndRestartForSummary(webIds, summaryId);
		}
		public async Task AddToSummary(string summaryId, string sessionId) {
			await PopulateDepedendenciesWithContext();
			await _webDataService.AddToSummary(summaryId, sessionId);
		}
		




		/// <summary>
		/// A null or empty configId falls back to the service's default config ID before the
		/// settings are loaded.
		/// </summary>
		public async Task<DisplaySettingsDTO> DisplaySettings(string configId) {
			await PopulateDepedendenciesWithContext();

			if (string.IsNullOrEmpty(configId)) {
				configId = await _webDataService.GetDefaultConfigIDAsync();
			}

			return await _webDataService.GetDisplaySettings(configId);
		}

		/// <summary>
		///	Determines whether connection is to a Magneto instance (as opposed to a Meridian instance).
		/// </summary>
		/// <returns><c>true</c> if Magneto; <c>false</c> otherwise.</returns>
		public async Task<bool> GetIsMagneto() {
			await PopulateDepedendenciesWithContext();
			return _webDataService.GetIsMagneto();
		}
		
		public async Task TraceFinalHopOnly(string[] ids) {
			await PopulateDepedendenciesWithContext();
			await _webDataService.TraceFinalHopOnly(ids);
		}
		/// <summary>
		///	Initiates re-resolution of the host (and all associated hops and related sessions) with the given ID.
		/// </summary>
		public async Task ReresolveHost(string id) {
			await PopulateDepedendenciesWithContext();
			await _webDataService.ReresolveHost(id);
		}
		
		public async Task UpdateHostValue(string id, string valueName, string value) {
			await PopulateDepedendenciesWithContext();
			await _webDataService.UpdateHostValue(id, valueName, value);
		}


		public async Task CreateAgent(string name, bool isTemplate) {
			await PopulateDepedendenciesWithContext();

			var sentinel = await _webDataService.CreateAgent(name, isTemplate);
		}

		public async Task DeleteAgent(string sentinelId, bool shouldUninstall) {
			await PopulateDepedendenciesWithContext();

			await _webDataService.DeleteAgent(sentinelId, shouldUninstall);
		}
		
		public async Task ForceReconnect(string sentinelId) {
			await PopulateDepedendenciesWithContext();

			await _webDataService.ForceReconnect(sentinelId);
		}

		
		public async Task<string> CreateSummary(string desc) {
			await PopulateDepedendenciesWithContext();

			return await _webDataService.CreateSummary(desc);
		}


		public async Task<string> AgentDownloadLink(string agentId) {
			await PopulateDepedendenciesWithContext();

			return await _webDataService.AgentDownloadLink(agentId);
		}

		
		public async Task<bool> GetDisplayCloudConnectPage() {
			await PopulateDepedendenciesWithContext();
			return _webDataService.GetDisplayCloudConnectPage();
		}


		

		

		
		public async Task UpdateSentinelName(string sentinelID, string newName, bool isTemplate) {
			await PopulateDepedendenciesWithContext();
			await _webDataService.UpdateSentinel(sentinelID, newName, isTemplate);
		}

		public async Task SendSupportTicket(string name, string email, string problem, string webClientLog) {
			await PopulateDepedendenciesWithContext();

			// The web client version comes from Constants, not from the caller.
			await _webDataService.SendSupportTicket(name, email, problem, Constants.CurrentWebClientVersion, webClientLog);
		}


		public async Task<WebSessionSnapshot[]> GetSessionsList() {
			await PopulateDepedendenciesWithContext();

			return await _webDataService.GetSessionsList();
		}
		public async Task<long> GetSampleCountForSession(string sessionID) {
			await PopulateDepedendenciesWithContext();

			return await _webDataService.GetSampleCountForSession(sessionID);
		}


		/// <summary>
		/// Plugin handler to have the server inject session data request claims into the connecting session user.
		/// Initial commands are then sent from the client to the server to complete the initialization of the query session.
		/// </summary>
		/// <param name="startValues"> dictionary of claims to add to connection </param>
		public async Task SetSessionStartValues(Dictionary<string, string> startValues) {
			// Replaces the identity that holds the query start values. A previous identity with
			// the same label is removed first; the removal runs only when Identities is a List,
			// since otherwise the cast gives null. Then a new identity with one claim per
			// dictionary entry is added. An empty dictionary adds nothing, so it only clears the
			// old values.
			ClaimsIdentity oldIdentity = Context.User.Identities.FirstOrDefault((id) => id.Label == Constants.QueryStartValuesIdentityKey);
			if (oldIdentity != null) (Context.User.Identities as List<ClaimsIdentity>)?.Remove(oldIdentity);

			if(startValues.Count > 0) {
				var identityToAdd = new ClaimsIdentity() { Label = Constants.QueryStartValuesIdentityKey };
				foreach(var claim in startValues) {
					identityToAdd.AddClaim(new Claim(claim.Key, claim.Value));
				}

				Context.User.AddIdentity(identityToAdd);
			}

			// Binds the account service again and re-runs OnConnectedAsync, including
			// base.OnConnectedAsync, so the registration service sees the new claims. AddOrUpdate
			// keeps this connection's task entries.
			await PopulateDepedendenciesWithContext();
			await OnConnectedAsync();
		}

		/// <summary>
		/// Returns the ID under which this connection's tasks and registrations are kept.
		/// </summary>
		public string GetConnectionId() => Context.ConnectionId;
	}
}
