using GALBERIX.ISQM.Domain.Comment;
using GALBERIX.ISQM.Data;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using GALBERIX.ISQM.Domain.Comment.Create;
using GALBERIX.ISQM.Logic.Extensions;
using GALBERIX.ISQM.Domain.Comment.Read;
using GALBERIX.ISQM.Domain.Comment.Update;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Comment Service
    /// </summary>
    public interface ICommentService
    {
        Task<ReadDashboardComments> GetDashboardComments(Guid? evaluationPeriodID = null, List<CommentObjectCategory> categories = null, CommentState? state = null, CommentMentionsFilter mentions = CommentMentionsFilter.Include, int page = 0, int pageSize = 10, CommentSort orderBy = CommentSort.RecordChange);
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

        public CommentService(ICommentRepository repository)
        {
            _repository = repository;
        }

        public async Task<ReadDashboardComments> GetDashboardComments(Guid? evaluationPeriodID = null, List<CommentObjectCategory> categories = null, CommentState? state = null, CommentMentionsFilter mentions = CommentMentionsFilter.Include, int page = 0, int pageSize = 10, CommentSort orderBy = CommentSort.RecordChange)
        {
            return await _repository.GetDashboardComments(evaluationPeriodID, categories, state, mentions, page, pageSize, orderBy);
        }

        public async Task<ReadFullComments> GetFullComments(Guid objectId, CommentObjectCategory category)
        {
            return await _repository.GetFullComments(objectId, category);
        }

        public async Task<Comment> CreateComment(NewComment comment)
        {
            return await _repository.CreateComment(comment);
        }

        public async Task<Comment> GetComment(Guid id)
        {
            return await _repository.GetComment(id);
        }

        public async Task UpdateComment(UpdateComment comment)
        {
            await _repository.UpdateComment(comment);
        }

        public async Task DeleteComment(Guid id)
        {
            await _repository.DeleteComment(id);
        }

        public async Task<Reply> CreateReply(NewReply reply)
        {
            return await _repository.CreateReply(reply);
        }

        public async Task<Reply> GetReply(Guid id)
        {
            return await _repository.GetReply(id);
        }

        public async Task UpdateReply(UpdateReply reply)
        {
            await _repository.UpdateReply(reply);
        }

        public async Task DeleteReply(Guid id)
        {
            await _repository.DeleteReply(id);
        }
    }
}
