/*
 * Exposes a collector's pause, resume, PP2 export/import, bucketed data-point queries and session
 * comment CRUD by forwarding each call to `_selfHostedPingServerService` and converting between
 * DTOs and stored entities. Comment operations first load the session by its web ID, then pass it
 * along with the entity. Times are converted to UTC before they reach the service, and stored
 * data-point times are converted back to local time on the way out.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using SelfHostedWebMigrations;
using ScreenResources;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Targets;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Entities;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utils;

namespace SelfHostedWebAPI.Services
{
	public partial class SelfHostedDataService : IWebDataService
	{
		public async Task PauseCollector(string webId)
		{
			await _selfHostedPingServerService.PauseItem(webId);
		}

		public async Task ResumeCollector(string webId)
		{
			await _selfHostedPingServerService.ResumeItem(webId);
		}

		public async Task<ValueTuple<string, byte[]>> GetPP2Data(string sessionID, DateTime beginRange, DateTime endRange, int MaxSampleCount)
		{
			Stream outStream;

			// The export stream comes back through an out parameter; it is disposed by the using
			// block below once its bytes are copied.
			await _selfHostedPingServerService.PreparePP2Export(sessionID, beginRange, endRange, out outStream);

			string result;
			byte[] bytesRecvd;
			using (outStream)
			{
				bytesRecvd = new byte[outStream.Length];
				outStream.Read(bytesRecvd, 0, (int)outStream.Length);
				result = Convert.ToBase64String(bytesRecvd);
			}

			// Both forms carry the same content: the Base64 text and the raw bytes it was encoded
			// from.
			return (result, bytesRecvd);
		}

		public async Task<string> ImportPP2File(string summaryId, byte[] fileBytes)
		{
			var session = await _selfHostedPingServerService.LoadSession(summaryId);
			using (Stream fileStream = new MemoryStream(fileBytes))
			{

				// Picks the session machine whose ID matches the session's target machine;
				// SingleOrDefault throws if more than one matches.
				var mc = session.Machines.SingleOrDefault(m => m.SessionMachineID == session.TargetMachineID);

				// A negative host ID marks a target that cannot take imported data, so the import
				// is refused before any bytes are read.
				if (mc.HostID < 0)
					throw new Exception("No host ID for that target, unable to import");

				int processedBytes = await _selfHostedPingServerService.ImportPP2File(fileStream, session);

				// The caller receives the processed byte count as text, such as "4096".
				return processedBytes.ToString();
			}
		}

		private async Task<DataPointBucketResult> getDataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter, CancellationToken cancelToken)
		{
			// Parse the targetId to get host ID so we know what collector object to use
			var idComponents = EntityId.A(targetId);
			// With no host ID in the parsed target ID, host 1 is queried.
			int targetHostId = idComponents.HostID ?? 1;

			var collector = await _selfHostedPingServerService.GetCollectorBySessionID(idComponents.SessionID);
			if (collector == null)
			{
				throw new Exception($"No collector found for session ID {idComponents.SessionID}; targetId was {targetId}");
			}

			IDateTimeRange temporals = await collector.GetDataTemporalsAsync();

			var result = new DataPointBucketResult();
			// The query range is sent in UTC, and the period is scaled by 10^7 ticks per second,
			// so 2.5 seconds becomes 25,000,000.
			var rawBuckets = await collector.GetDataPointBucketsAsync(
					targetHostId,
					startTime.ToUniversalTime(),
					endTime.ToUniversalTime(),
					(long)(periodSeconds * 1e7),
					includeJitter,
					false,
					cancelToken);
			result.Points = rawBuckets.A().Select(p => new DataPointBucketDTO(p as DataPointBucket)).ToList();
			// The first and last stored datapoint times cover the collector's whole data, not just
			// the requested range, and are returned in local time.
			result.FirstDatapoint = temporals.Start.ToLocalTime();
			result.MostRecentDatapoint = temporals.End.ToLocalTime();
			return result;
		}

		#region Comments

		public async Task<CommentDTO> CreateComment(CommentDTO newComment)
		{
			var session = await _selfHostedPingServerService.LoadSessionByIDAsync(newComment.SessionID);

			var commentToCreate = new SessionComment
			{
				CreatedBy = newComment.CommenterAlias,
				SessionID = newComment.SessionID,
				Text = newComment.CommentText,
				Timestamp = newComment.CommentDate.ToUniversalTime()
			};

			var createdComment = await _selfHostedPingServerService.CreateSessionComment(commentToCreate, session);

			return new CommentDTO(createdComment);
		}

		public async Task DeleteComment(string sessionWebId, long commentId)
		{
			var session = await _selfHostedPingServerService.LoadSessionByIDAsync(sessionWebId);

			await _selfHostedPingServerService.DeleteSessionComment(commentId, session);
		}

		public async Task UpdateComment(CommentDTO updatedComment)
		{
			var session = await _selfHostedPingServerService.LoadSessionByIDAsync(updatedComment.SessionID);

			var commentForSave = new SessionComment
			{
				CreatedBy = updatedComment.CommenterAlias,
				CommentID = updatedComment.ID.Value,
				SessionID = updatedComment.SessionID,
				Text = updatedComment.CommentText,
				Timestamp = updatedComment.CommentDate.ToUniversalTime()
			};

			await _selfHostedPingServerService.UpdateSessionComment(commentForSave, session);
		}

		public async Task<IEnumerable<CommentDTO>> GetCommentsForSession(string sessionWebId, DateTime startDate, DateTime endDate)
		{
			startDate = startDate.ToUniversalTime();
			endDate = endDate.ToUniversalTime();

			var session = await _selfHostedPingServerService.LoadSessionByIDAsync(sessionWebId);

			var wrappedComments = await _selfHostedPingServerService.GetSessionComments(session, startDate, endDate);

			// The returned sequence is deferred, so the sort and the DTO conversion run only when
			// the caller enumerates it.
			return wrappedComments
				.OrderBy(cmt => cmt.B())
				.Select(cmt => new CommentDTO(cmt as IWrappedComment));
		}

		#endregion Comments
	}
}
