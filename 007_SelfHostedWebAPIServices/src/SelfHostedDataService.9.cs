using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedWebAPI.Models;
using Targets;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Utils;
using e;
using str = Text.StringTable;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : SharedWebAPI.Services.IWebDataService
    {

        public enum UserPermissionType
        {
            None,
            ViewOnly,
            Edit,
            Read = ViewOnly,
            Admin = Edit
        }

        public async Task RestartCollectorBySessionId(string webId)
        {
            EntityId webIdClass = EntityId.A(webId);
            var current = await GetCollectorBySessionId(webIdClass.A());
            if (current == null)
            {
                throw new Exception(str.GetString120() + webId + str.GetString92());
            }
            await current.StartAsync();
        }

        public async Task<(String, byte[])> GetPP2BySessionId(
            String sessionID,
            DateTime beginRange,
            DateTime endRange,
            int MaxSampleCount = 200000)
        {
            EntityId webIdClass = EntityId.A(sessionID);
            var c = await GetCollectorBySessionId(webIdClass.A());
            var bytes = await _selfHostedPingServerService.GetPingServer().SavePP2Async(c.C(), beginRange, endRange, MaxSampleCount, _selfHostedPingServerService.GetLicense().D());
            return (c.E().PreferredName, bytes);
        }

        public async Task<IEnumerable<CommentDTO>> GetComments(
            String sessionWebId,
            DateTime startDate,
            DateTime endDate)
        {
            EntityId webId = EntityId.A(sessionWebId);
            var collector = await GetCollectorBySessionId(webId.A());
            return (await collector.GetCommentsAsync()).Where(cmt => cmt.B() >= startDate && cmt.B() < endDate).OrderBy(cmt => cmt.B()).Select(cmt => new CommentDTO
            {
                Id = cmt.a().ToString(),
                Text = cmt.b(),
                Type = str.GetString5(),
                When = DateTime.SpecifyKind(cmt.B(), DateTimeKind.Utc),
                ExtraAttributesJson = str.GetString5(),
                SessionWebId = new EntityId(webId.A(), null).B()
            });
        }

        public async Task<CommentDTO> SaveNewComment(
            CommentDTO newComment)
        {
            EntityId webId = EntityId.A(newComment.SessionWebId);
            var collector = await GetCollectorBySessionId(webId.A());
            var comment1 = new CommentModel();
            comment1.A(newComment.Text);
            comment1.A(newComment.When.ToUniversalTime());
            comment1.A(false);
            IComment comment2 = await collector.UpdateCommentAsync(comment1, CommentAction.Insert);
            newComment.Id = comment2.a().ToString();
            CommentDTO newComment1 = newComment;
            return newComment1;
        }

#if REPEATED_MEMBER // UpdateComment, DeleteComment: built from SelfHostedDataService.2.cs (with CreateComment and GetCommentsForSession there, one comment DTO shape)
        public async Task UpdateComment(
            CommentDTO updatedComment)
        {
            EntityId webIdClass = EntityId.A(updatedComment.SessionWebId);
            var collector = await GetCollectorBySessionId(webIdClass.A());
            var comment = new CommentModel();
            comment.A(Convert.ToInt64(updatedComment.Id ?? throw new Exception(str.GetString125())));
            comment.A(updatedComment.Text);
            comment.A(false);
            comment.A(updatedComment.When.ToUniversalTime());
            await collector.UpdateCommentAsync(comment, CommentAction.Update);
        }

        public async Task DeleteComment(
     String sessionWebId,
     Int64 commentId)
        {
            EntityId webIdClass = EntityId.A(sessionWebId);
            var collector = await GetCollectorBySessionId(webIdClass.A());
            var comment = new CommentModel();
            comment.A(commentId);
            await collector.UpdateCommentAsync(comment, CommentAction.Delete);
        }
#endif

        // Load the uploaded PP2, optionally attaching it to an existing summary
        public async Task<String> UploadPP2(
            String summaryId,
            Byte[] fileBytes)
        {
            bool isSummaryMissing = string.IsNullOrWhiteSpace(summaryId) || summaryId == str.GetString121();
            var summary = isSummaryMissing ? null : await _selfHostedPingServerService.GetSummary(summaryId);
            if (!isSummaryMissing && summary == null)
            {
                throw new Exception(str.GetString122() + summaryId + str.GetString123());
            }

            string newTemporaryID = GuidExtensions.ToBase32(Guid.NewGuid());
            var temporaryID = await _selfHostedPingServerService.GetPingServer().LoadPP2Async(fileBytes, serialNumberOverride: newTemporaryID);
            int hostId = (await _selfHostedPingServerService.GetPingServer().GetCollectorByIDAsync(temporaryID)).E().HostID;

            if (isSummaryMissing)
            {
                return string.Format(str.GetString124(), newTemporaryID, hostId);
            }

            await summary.A(temporaryID, hostId);

            return newTemporaryID;
        }
    }
}
