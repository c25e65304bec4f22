/*
 * Handles comments and replies attached to objects of a given category. Reads pass through to the
 * comment repository, while creates and updates build the stored Comment or Reply here. On create,
 * the author comes from the identity service and the posting time is UTC now. On update, the
 * comment author is carried over from the stored record, and a reply takes only new content and
 * mentions. Dashboard reads filter by period, categories, state and mentions, with paging and
 * sort.
 */
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain.Comment;
using GALBERIX.ISQM.Data;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using GALBERIX.ISQM.Domain.Comment.Create;
using GALBERIX.ISQM.Domain.Comment.Read;
using GALBERIX.ISQM.Domain.Comment.Update;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Comment Service
    /// </summary>
    public interface ICommentService
    {
        /// <summary>
        /// All filters are optional; the defaults ask for page 0 of size 10, sorted by
        /// CommentSort.PostedOnDescending, with the mentions filter set to All.
        /// </summary>
        Task<ReadDashboardComments> GetDashboardComments(Guid? evaluationPeriodID = null, List<CommentObjectCategory> categories = null, CommentState? state = null, CommentMentionsFilter mentions = CommentMentionsFilter.All, int page = 0, int pageSize = 10, CommentSort orderBy = CommentSort.PostedOnDescending);
        Task<ReadFullComments> GetFullComments(Guid objectId, CommentObjectCategory category);
        Task<Comment> CreateComment(NewComment comment);
        Task<Comment> GetComment(Guid id);
        Task UpdateComment(UpdateComment comment);
        Task DeleteComment(Guid id);
        Task<Reply> CreateReply(NewReply reply);
        Task<Reply> GetReply(Guid id);
        Task UpdateReply(UpdateReply reply);
        Task DeleteReply(Guid id);
    }

    /// <summary>
    /// Service class for Comment
    /// </summary>
    public class CommentService : ICommentService
    {
        private readonly ICommentRepository _repository;
        private readonly IIdentityService _identityService;

        public CommentService(ICommentRepository repository, IIdentityService identityService)
        {
            _repository = repository;
            _identityService = identityService;
        }

        public async Task<ReadDashboardComments> GetDashboardComments(Guid? evaluationPeriodID = null, List<CommentObjectCategory> categories = null, CommentState? state = null, CommentMentionsFilter mentions = CommentMentionsFilter.All, int page = 0, int pageSize = 10, CommentSort orderBy = CommentSort.PostedOnDescending)
        {
            // Page and pageSize are not clamped here and reach the repository as given.
            return await _repository.GetDashboardComments(evaluationPeriodID, categories, state, mentions, page, pageSize, orderBy);
        }

        public async Task<ReadFullComments> GetFullComments(Guid objectId, CommentObjectCategory category)
        {
            return await _repository.GetFullComments(objectId, category);
        }

        public async Task<Comment> CreateComment(NewComment comment)
        {
            // Author and posting time are set here: UserID comes from the identity service and
            // PostedOn is UTC now. The request supplies only content, target object, category and
            // mentions.
            return await _repository.CreateComment(new Comment
            {
                Content = comment.Content,
                ObjectID = comment.ObjectID,
                Category = comment.Category,
                AtMentions = comment.AtMentions,
                UserID = await _identityService.GetMyUserID(),
                PostedOn = DateTime.UtcNow
            });
        }

        public async Task<Comment> GetComment(Guid id)
        {
            return await _repository.GetComment(id);
        }

        public async Task UpdateComment(UpdateComment comment)
        {
            // The repository writes every field, so the author is kept from the stored comment
            Comment existing = await _repository.GetComment(comment.ID);
            // Every other field, including state, resolution details and PostedOn, is taken from
            // the request. An unknown ID leaves existing null, so reading UserID throws
            // NullReferenceException.
            await _repository.UpdateComment(new Comment
            {
                ID = comment.ID,
                State = comment.State,
                ResolvedOn = comment.ResolvedOn,
                ResolvedBy = comment.ResolvedBy,
                Content = comment.Content,
                ObjectID = comment.ObjectID,
                Category = comment.Category,
                AtMentions = comment.AtMentions,
                PostedOn = comment.PostedOn,
                UserID = existing.UserID
            });
        }

        public async Task DeleteComment(Guid id)
        {
            await _repository.DeleteComment(id);
        }

        public async Task<Reply> CreateReply(NewReply reply)
        {
            // As with comments, the reply's author and UTC posting time are set here rather than
            // taken from the request.
            return await _repository.CreateReply(new Reply
            {
                ParentCommentID = reply.ParentCommentID,
                ObjectID = reply.ObjectID,
                Content = reply.Content,
                AtMentions = reply.AtMentions,
                UserID = await _identityService.GetMyUserID(),
                PostedOn = DateTime.UtcNow
            });
        }

        public async Task<Reply> GetReply(Guid id)
        {
            return await _repository.GetReply(id);
        }

        public async Task UpdateReply(UpdateReply reply)
        {
            // Read-modify-write: only Content and AtMentions change, so author, parent, object and
            // posting time stay as stored. An unknown ID leaves existing null, and the assignment
            // throws NullReferenceException.
            Reply existing = await _repository.GetReply(reply.ID);
            existing.Content = reply.Content;
            existing.AtMentions = reply.AtMentions;
            await _repository.UpdateReply(existing);
        }

        public async Task DeleteReply(Guid id)
        {
            await _repository.DeleteReply(id);
        }
    }
}
