using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Domain.Comment;
using GALBERIX.ISQM.Domain.Comment.Read;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain;

namespace GALBERIX.ISQM.Data
{
    public interface ICommentRepository
    {
        /// <summary>
        /// Retrieves comments for a given object
        /// </summary>
        /// <param name="objectID">ObjectID of the Comments</param>
        /// <returns></returns>
        public Task<ReadFullComments> GetFullComments(Guid objectID, CommentObjectCategory category);

        /// <summary>
        /// Retrieves comments for the given evaluation period, across allomments, ordered by the given ordered by rule
        /// </summary>
        /// <returns></returns>
        public Task<ReadDashboardComments> GetDashboardComments(
            Guid? evaluationPeriodID = null,
            List<CommentObjectCategory> categories = null,
            CommentState? state = null,
            CommentMentionsFilter mentions = CommentMentionsFilter.None,
            int page = 1,
            int pageSize = 10,
            CommentSort orderBy = CommentSort.PostedOnDescending);

        /// <summary>
        /// Gets the comment for the passed in id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<Comment> GetComment(Guid id);

        /// <summary>
        /// This will create a new comment
        /// </summary>
        /// <param name="newComment"></param>
        public Task<Comment> CreateComment(Comment newComment);

        /// <summary>
        /// This will update the passed in comment
        /// Create/DeactivationDate don't get updated though
        /// </summary>
        /// <param name="updated"></param>
        public Task UpdateComment(Comment updated);

        /// <summary>
        /// This will delete the comment.
        /// </summary>
        /// <param name="id"></param>
        public Task DeleteComment(Guid id);

        /// <summary>
        /// This will delete all comments of a given object. Using for deleting connected node
        /// </summary>
        /// <param name="objectId"></param>
        public Task DeleteComments(Guid objectId);

        /// <summary>
        /// Retrieves the count of comments at each object level with an additive pattern. Comment counts at higher level will reflect number of comments at lower levels as well
        /// i.e.: If there are 4 components on an evaluation with a combined 12 risks, component controls, and auxillary component controls, there will be at least 13 rows returned (including the evaluation)
        /// 1 for the evaluation itself, 4 components, and the 12 individual counts of comment records for each object id that exists in this scenario. 
        /// (sum of all these counts should equal the number of comment records in the database for the given state)
        /// </summary>
        /// <param name="state"></param>
        /// <param name="evaluationPeriodId"></param>
        /// <returns></returns>
        public Task<IEnumerable<CommentCount>> GetCommentCounts(CommentState state, Guid evaluationPeriodId);

        /// <summary>
        /// This will get the reply for the passed in id
        /// </summary>
        /// <param name="id"></param>
        public Task<Reply> GetReply(Guid id);

        /// <summary>
        /// This will create a new reply
        /// </summary>
        /// <param name="newReply"></param>
        public Task<Reply> CreateReply(Reply newReply);

        /// <summary>
        /// This will update the passed in reply
        /// Create/DeactivationDate don't get updated though
        /// </summary>
        /// <param name="updated"></param>
        public Task UpdateReply(Reply updated);

        /// <summary>
        /// This will delete the reply. 
        /// </summary>
        /// <param name="id"></param>
        public Task DeleteReply(Guid id);
    }
}
