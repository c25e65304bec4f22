/*
 * Reads and writes comments, their replies and the at-mention rows that hang off either one,
 * behind ICommentRepository. The dashboard list and the per-object counts use raw SQL through
 * Dapper. Single-object reads, creates, updates and the reply delete go through an
 * ApplicationContext, with AutoMapper converting between domain objects and DTOModels. Create and
 * update first save the comment or reply, then write its at-mention rows against that ID, both
 * inside one transaction. Every method opens and disposes its own connection or context, so calls
 * share only the three injected services.
 */
using AutoMapper;
using Dapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain.Comment;
using GALBERIX.ISQM.Domain.Comment.Read;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Holds no state of its own beyond the injected services, so no connection, change tracker or
    /// transaction is shared between calls.
    /// </summary>
    public class CommentRepository : ICommentRepository
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;

        public CommentRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
        }

        /// <summary>
        /// Appends one " AND …" clause per active filter to "WHERE 1=1", binds each caller value as
        /// a named Dapper parameter, and runs a single query returning every matching row. Counting
        /// and paging then happen in memory. For example, with pageSize 10 and page 2,
        /// Skip(20).Take(10) returns rows 21–30 of the sorted result.
        /// </summary>
        public async Task<ReadDashboardComments> GetDashboardComments(
            Guid? evaluationPeriodID = null,
            List<CommentObjectCategory> categories = null,
            CommentState? state = null,
            CommentMentionsFilter mentions = CommentMentionsFilter.None,
            int page = 1,
            int pageSize = 10,
            CommentSort orderBy = CommentSort.PostedOnDescending)
        {
            // Read up front because three of the mention filters compare against the caller's user
            // ID.
            Guid userId = await _identityService.GetMyUserID();

            var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());

            try
            {
                var parameters = new DynamicParameters();
                string filter = string.Empty;
                if (evaluationPeriodID.HasValue)
                {
                    filter += " AND i.EvaluationPeriodID=@EvaluationPeriodID";
                    parameters.Add("EvaluationPeriodID", evaluationPeriodID.Value);
                }

                // Two categories produce " AND (i.ItemType=@Category0 OR i.ItemType=@Category1)".
                // Each parameter holds the enum member's name, so it only matches ItemType values
                // spelled like those names.
                if (categories != null && categories.Count() > 0)
                {
                    filter += " AND (";

                    var numCategories = (int)categories.Count();
                    for (int i = 0; i <= numCategories - 1; i++)
                    {
                        filter += $"i.ItemType=@Category{i}";
                        parameters.Add($"Category{i}", System.Enum.GetName(typeof(CommentObjectCategory), categories[i]));
                        // The last term gets no trailing OR, so the closing parenthesis ends a
                        // complete expression.
                        if (i < numCategories - 1)
                            filter += " OR ";
                    }
                    filter += ")";
                }

                // A null state, or any value other than Unresolved or Resolved, adds no condition, so both
                // states are returned.
                switch (state)
                {
                    case CommentState.Unresolved:
                        filter += " AND [State]=@State";
                        parameters.Add("State", (int)CommentState.Unresolved);
                        break;
                    case CommentState.Resolved:
                        filter += " AND [State]=@State";
                        parameters.Add("State", (int)CommentState.Resolved);
                        break;
                }

                // Filters rely on the AtMention join aliased a, which yields one row per mention.
                // Authored keeps the caller's own rows. AuthoredWithMentions also needs at least
                // one mention. Mentioned needs a mention of the caller. None keeps only rows with
                // no mention at all. Any other value adds no condition.
                switch (mentions)
                {
                    case CommentMentionsFilter.Authored:
                        filter += " AND c.UserID=@UserId";
                        parameters.Add("UserId", userId);
                        break;
                    case CommentMentionsFilter.AuthoredWithMentions:
                        filter += " AND c.UserID=@UserId AND a.AtMention IS NOT NULL";
                        parameters.Add("UserId", userId);
                        break;
                    case CommentMentionsFilter.Mentioned:
                        filter += " AND a.AtMention=@UserId";
                        parameters.Add("UserId", userId);
                        break;
                    case CommentMentionsFilter.None:
                        filter += " AND a.AtMention IS NULL";
                        break;
                }

                // The CTE gives comments and replies one shape. A reply takes its parent's State
                // and Category, and its CommentID is the parent's ID. The inner join to ReadItems
                // drops rows whose object is not there. Mentions join on the row's own ID, so a
                // reply is matched by its own mentions, not its parent's. DISTINCT merges rows
                // repeated by several permission or mention matches. Only fixed text is
                // interpolated; every caller value is a parameter.
                string query = $@"
                    WITH Comment_CTE (
                        CommentID
                        ,ID
	                    ,[State]
	                    ,Content
	                    ,ObjectID
	                    ,Category
	                    ,UserID
	                    ,PostedOn
	                    ,[Type]
	                    ,Row_Num
                    )
                    AS  
                    (  
	                    SELECT *
	                    ,ROW_NUMBER() OVER(PARTITION BY CommentID ORDER BY PostedOn DESC) AS Row_Num
	                    FROM (
		                    SELECT ID AS CommentID
			                        ,ID
			                        ,[State]
			                        ,Content
			                        ,ObjectID
			                        ,Category
			                        ,UserID
			                        ,PostedOn
			                        ,'C' AS [Type]
		                        FROM Comment
		                    UNION ALL
		                    SELECT r.ParentCommentID AS CommentID
			                        ,r.ID
			                        ,c.[State]
			                        ,r.Content
			                        ,r.ObjectID
			                        ,c.Category
			                        ,r.UserID
			                        ,r.PostedOn
			                        ,'R' AS [Type]
		                        FROM Reply r
		                        JOIN Comment c ON r.ParentCommentID = c.ID
		                        ) c
                    )
                    SELECT DISTINCT c.ID
		                    ,c.[State]
		                    ,c.Content
		                    ,c.ObjectID
		                    ,c.Category
		                    ,c.UserID
		                    ,COALESCE(p.DisplayName, 'Unknown') AS UserName
		                    ,c.PostedOn
		                    ,i.Name AS ObjectName
		                    ,i.ItemType AS Title
                    		,CONCAT('/item/view?itemType=', i.ItemType, '&itemID=', c.ObjectID, '&openComment=true')  AS CommentUrl
                    FROM Comment_CTE c
                    JOIN ReadItems i ON i.ID = c.ObjectID
                    LEFT JOIN ApplicationPermission p ON p.UserId = c.UserID
                    LEFT JOIN AtMention a ON c.ID = a.ParentID
                    WHERE 1=1{filter}
                    ORDER BY PostedOn {(orderBy == CommentSort.PostedOnDescending ? "DESC" : "")}
            ";

                IEnumerable<ReadDashboardComment> comments = null;

                try
                {
                    // The exception is traced, then rethrown with a bare throw so the caller still
                    // gets the original stack trace.
                    comments = await connection.QueryAsync<ReadDashboardComment>(query, parameters);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e);
                    throw;
                }

                // Dapper buffers QueryAsync results by default, so counting and then skipping both
                // walk the same in-memory list rather than re-running the query.
                var totalCount = comments.Count();

                // Apply in-memory paging; page 0 is the first page.
                var results = comments.Skip(page * pageSize).Take(pageSize).ToList();

                // TotalCount is taken before paging, so callers can work out the page count. For
                // example, 23 rows at pageSize 10 give 3 pages. Page echoes the requested value
                // unchanged.
                var result = new ReadDashboardComments
                {
                    Page = page,
                    TotalCount = totalCount,
                    Comments = results
                };

                return result;
            }
            finally
            {
                if (connection != null)
                    await connection.DisposeAsync();
            }
        }

        /// <summary>
        /// Loads every comment for one object and category, with its replies, in one EF query. Each
        /// comment and reply is mapped, given a display name from a preloaded lookup, and given its
        /// mention list by a separate query per item. Replies and comments are sorted oldest first.
        /// UserID tells the caller which user is reading.
        /// </summary>
        public async Task<ReadFullComments> GetFullComments(Guid objectID, CommentObjectCategory category)
        {
            var result = new ReadFullComments();
            result.Category = category;
            result.ObjectID = objectID;
            result.UserID = await _identityService.GetMyUserID();

            // As on the dashboard: the title is the object's item type and unknown users are named 'Unknown'.
            await using (var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString()))
                result.Title = await connection.QueryFirstOrDefaultAsync<string>("SELECT ItemType FROM ReadItems WHERE ID = @ObjectID", new { ObjectID = objectID });

            // Title stays null when ReadItems has no row for the object, because
            // QueryFirstOrDefaultAsync then returns the default string.
            List<ReadComment> readComments = new List<ReadComment>();

            var context = new ApplicationContext(_connectionStringService);
            try
            {
                // Category is compared as a nullable int against the byte value of the requested
                // category, so comments with a null Category never match.
                var dtoComments = await context.Comments
                    .Include(x => x.Replies)
                    .Where(x => x.ObjectId == objectID && (int?)x.Category == (byte) category)
                    .ToListAsync();
                // The whole permission table is read once. It is grouped by UserId because a user
                // can have several rows, and the first row's DisplayName is used. Grouping first
                // stops ToDictionary from throwing on duplicate keys.
                var userNames = (await context.ApplicationPermissions.ToListAsync()).GroupBy(x => x.UserId).ToDictionary(x => x.Key, x => x.First().DisplayName);
                // Falls back to "Unknown", the same text the dashboard query produces through
                // COALESCE.
                string UserName(Guid userId) => userNames.TryGetValue(userId, out var name) ? name : "Unknown";

                foreach (var dtoComment in dtoComments)
                {
                    var readComment = _mapper.Map<ReadComment>(dtoComment);
                    readComment.UserName = UserName(dtoComment.UserId);
                    // An unresolved comment gets a null resolver name, not "Unknown".
                    readComment.ResolvedByUserName = dtoComment.ResolvedBy.HasValue ? UserName(dtoComment.ResolvedBy.Value) : null;
                    // Queries run one after another on the same context; a single EF Core context
                    // does not allow overlapping operations, so they are awaited in turn.
                    readComment.AtMentions = await context.AtMentions
                        .Where(x => x.ParentId == dtoComment.Id)
                        .Select(x => x.AtMention1)
                        .ToListAsync();

                    List<ReadReply> readReplies = new List<ReadReply>();
                    foreach (var dtoReply in dtoComment.Replies)
                    {
                        var readReply = _mapper.Map<ReadReply>(dtoReply);
                        readReply.UserName = UserName(dtoReply.UserId);
                        readReply.AtMentions = await context.AtMentions
                            .Where(x => x.ParentId == dtoReply.Id)
                            .Select(x => x.AtMention1)
                            .ToListAsync();

                        readReplies.Add(readReply);
                    }

                  // Replies are ordered oldest first. OrderBy is deferred, so the sort runs
                  // whenever the result is enumerated.
                  readComment.Replies = readReplies.OrderBy(c => c.PostedOn);
                     readComments.Add(readComment);
                }

                result.Comments = readComments.OrderBy(c => c.PostedOn);
                return result;
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }
        }

        /// <summary>
        /// FindAsync looks in the context's tracked entities before querying the database. A
        /// missing ID raises NotFoundException. Mentions are read from the AtMention table by
        /// ParentId and attached after mapping.
        /// </summary>
        public async Task<Comment> GetComment(Guid id)
        {
            Comment returnObj;

            var context = new ApplicationContext(_connectionStringService);
            try
            {
                var dto = await context.Comments.FindAsync(id);

                if (dto.IsNull())
                    throw new NotFoundException();

                returnObj = _mapper.Map<Comment>(dto);

                returnObj.AtMentions = await context.AtMentions.Where(x => x.ParentId == returnObj.ID).Select(x => x.AtMention1).ToListAsync();
                return returnObj;
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }

        }

        /// <summary>
        /// The ID is generated here, replacing whatever the mapping produced. The comment row is
        /// saved first so its ID exists before the mention rows that point at it. Both saves sit in
        /// one transaction, so a failure in either is rolled back together.
        /// </summary>
        public async Task<Comment> CreateComment(Comment newComment)
        {
            var context = new ApplicationContext(_connectionStringService);
            try
            {
                using var transaction = await context.Database.BeginTransactionAsync();

                var newDTO = _mapper.Map<DTOModels.Comment>(newComment);
                newDTO.Id = Guid.NewGuid();

                try
                {
                    await context.Comments.AddAsync(newDTO);
                    await context.SaveChangesAsync();

                    // One AtMention row per entry, each with its own new ID. An empty list adds
                    // nothing, and the second save then writes no rows.
                    foreach (var atMention in newComment.AtMentions)
                        context.AtMentions.Add(new DTOModels.AtMention() { AtMention1 = atMention, Id = Guid.NewGuid(), ParentId = newDTO.Id });

                    await context.SaveChangesAsync();
                    await transaction.CommitAsync();
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e);
                    await transaction.RollbackAsync();
                    throw;
                }

                // Re-reads through GetComment, which opens a fresh context. The returned object
                // therefore reflects what was committed, including the mention list.
                return await GetComment(newDTO.Id);
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }
        }

        /// <summary>
        /// Update marks the mapped entity as modified, so all of its mapped columns are written,
        /// not only changed ones. Mentions are replaced wholesale: existing rows are deleted, then
        /// the supplied list is inserted. There is no catch here; if an exception occurs, the
        /// transaction is disposed without a commit and its changes are not kept.
        /// </summary>
        public async Task UpdateComment(Comment updated)
        {
            var context = new ApplicationContext(_connectionStringService);
            try
            {
                using var transaction = await context.Database.BeginTransactionAsync();

                // If no Comment row has this ID, the save affects zero rows, and EF Core reports
                // that as a concurrency exception.
                context.Comments.Update(_mapper.Map<DTOModels.Comment>(updated));

                var existingAtMentions = await context.AtMentions.Where(x => x.ParentId == updated.ID).ToListAsync();
                context.AtMentions.RemoveRange(existingAtMentions);
                // This first save applies the update and the removals; the replacement mentions
                // are written by the second save with fresh IDs.
                await context.SaveChangesAsync();

                foreach (var atMention in updated.AtMentions)
                    context.AtMentions.Add(new DTOModels.AtMention() { AtMention1 = atMention, Id = Guid.NewGuid(), ParentId = updated.ID });

                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }
        }

        /// <summary>
        /// Runs one batch of four statements: mentions on the comment's replies, the replies,
        /// mentions on the comment, then the comment. Rows that point at a reply or comment are
        /// removed before it. An unknown ID deletes nothing and raises no error, unlike
        /// DeleteReply. No explicit transaction is opened here.
        /// </summary>
        public async Task DeleteComment(Guid id)
        {
            var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            string sqlRaw = @"
                            delete a from AtMention a
	                            inner join Reply r
		                            on a.ParentID = a.ParentID
	                            inner join Comment c
		                            on r.ParentCommentID = c.ID
                            where a.ParentID = r.ID and c.ID = @commentID

                            delete r from Reply r
	                            inner join Comment c
		                            on r.ParentCommentID = c.ID
                            where c.ID = @commentID

                            delete a from AtMention a
	                            inner join Comment c
		                            on a.ParentID = c.ID
                            where a.ParentID = @commentID and c.ID = @commentID

                            delete from Comment 
                            where ID = @commentID
                ";

            try
            {
                // QueryAsync is used only to send the batch; the statements return no rows.
                await connection.QueryAsync(sqlRaw, new { commentID = id });

            }
            finally
            {
                if (connection != null)
                    await connection.DisposeAsync();
            }
        }

        /// <summary>
        /// Same four-step, children-first order as DeleteComment, but keyed by ObjectID. It removes
        /// every comment on the object, whatever its category, together with their replies and
        /// mentions.
        /// </summary>
        public async Task DeleteComments(Guid objectId)
        {
            var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            string sqlRaw;

            try
            {
                sqlRaw = @"
                            delete a from AtMention a
	                            inner join Reply r
		                            on a.ParentID = a.ParentID
	                            inner join Comment c
		                            on r.ParentCommentID = c.ID
                            where a.ParentID = r.ID and c.ObjectID = @objectID

                            delete r from Reply r
	                            inner join Comment c
		                            on r.ParentCommentID = c.ID
                            where c.ObjectID = @objectID

                            delete a from AtMention a
	                            inner join Comment c
		                            on a.ParentID = c.ID
                            where a.ParentID = c.ID and c.ObjectID = @objectID

                            delete from Comment 
                            where ObjectID = @objectID
                ";

                await connection.QueryAsync(sqlRaw, new { objectID = objectId });
            }
            finally
            {
                if (connection != null)
                    await connection.DisposeAsync();
            }
        }

        public async Task<IEnumerable<CommentCount>> GetCommentCounts(CommentState state, Guid evaluationPeriodId)
        {
            var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());

            try
            {
                var query = @"
                        SELECT COUNT(DISTINCT c.[ID]) AS Count, 
                        [ObjectID],
                        [Category]
                        FROM [dbo].[Comment] as c (nolock)
                        join [EngagementHierarchy] as h  on
                        h.ChildID = c.ObjectID
                        WHERE c.[State] = @State and h.EngagementID = @EngagementId
                        GROUP BY [ObjectID],[Category]
                        UNION
                        SELECT COUNT([ID]) AS Count,
                        [ObjectID],
                        [Category]
                        FROM [dbo].[Comment]
                        WHERE [State] = @State and ObjectID = @EngagementId
                        GROUP BY [ObjectID],[Category]
                ";

                // Dapper sends the CommentState enum as its underlying integer, which is how State
                // is compared with the column.
                var result = await connection.QueryAsync<CommentCount>(query,
                    new
                    {
                        State = state,
                        EngagementId = evaluationPeriodId
                    });

                return result;
            }
            finally
            {
                if (connection != null)
                    await connection.DisposeAsync();
            }
        }

        /// <summary>
        /// Same lookup as GetComment, applied to replies: NotFoundException on a missing ID, and
        /// mentions attached after mapping.
        /// </summary>
        public async Task<Reply> GetReply(Guid id)
        {
            Reply returnObj;

            var context = new ApplicationContext(_connectionStringService);
            try
            {
                var dto = await context.Replies.FindAsync(id);

                if (dto.IsNull())
                    throw new NotFoundException();

                returnObj = _mapper.Map<Reply>(dto);

                returnObj.AtMentions = await context.AtMentions.Where(x => x.ParentId == returnObj.ID).Select(x => x.AtMention1).ToListAsync();
                return returnObj;
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }

        }

        /// <summary>
        /// Follows the CreateComment sequence. The reply is saved under a new ID, its mentions are
        /// saved against that ID in the same transaction, and it is then re-read through GetReply.
        /// The parent link comes from whatever the mapping puts on the DTO.
        /// </summary>
        public async Task<Reply> CreateReply(Reply newReply)
        {
            var context = new ApplicationContext(_connectionStringService);
            try
            {
                using var transaction = await context.Database.BeginTransactionAsync();
                var newDTO = _mapper.Map<DTOModels.Reply>(newReply);
                newDTO.Id = Guid.NewGuid();

                try
                {
                    await context.Replies.AddAsync(newDTO);
                    await context.SaveChangesAsync();

                    foreach (var atMention in newReply.AtMentions)
                        context.AtMentions.Add(new DTOModels.AtMention() { AtMention1 = atMention, Id = Guid.NewGuid(), ParentId = newDTO.Id });

                    await context.SaveChangesAsync();
                    await transaction.CommitAsync();
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e);
                    await transaction.RollbackAsync();
                    throw;
                }

                return await GetReply(newDTO.Id);
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }
        }

        /// <summary>
        /// Mirrors UpdateComment for replies: the whole mapped entity is written, and its mention
        /// rows are deleted and reinserted inside one transaction.
        /// </summary>
        public async Task UpdateReply(Reply updated)
        {
            var context = new ApplicationContext(_connectionStringService);
            try
            {
                using var transaction = await context.Database.BeginTransactionAsync();
                context.Replies.Update(_mapper.Map<DTOModels.Reply>(updated));

                var existingAtMentions = await context.AtMentions.Where(x => x.ParentId == updated.ID).ToListAsync();
                context.AtMentions.RemoveRange(existingAtMentions);
                await context.SaveChangesAsync();

                foreach (var atMention in updated.AtMentions)
                    context.AtMentions.Add(new DTOModels.AtMention() { AtMention1 = atMention, Id = Guid.NewGuid(), ParentId = updated.ID });

                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }
        }

        /// <summary>
        /// Unlike the SQL deletes, a missing reply raises NotFoundException. The reply and its
        /// mentions are removed in a single SaveChangesAsync, which EF Core wraps in its own
        /// transaction.
        /// </summary>
        public async Task DeleteReply(Guid id)
        {
            var context = new ApplicationContext(_connectionStringService);
            try
            {
                var dto = await context.Replies.FindAsync(id);

                if (dto.IsNull())
                    throw new NotFoundException();

                var atMentions = await context.AtMentions.Where(x => x.ParentId == id).ToListAsync();
                context.AtMentions.RemoveRange(atMentions);

                context.Replies.Remove(dto);
                await context.SaveChangesAsync();
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }
        }
    }
}
