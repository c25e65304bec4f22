/*
 * Answers whether one user is directly linked to one item: they created it, own it, or test,
 * review or evaluate it. It sends a single Dapper query to the application database and turns the
 * resulting count into a boolean. Each call opens and disposes its own connection, and the class
 * keeps only its connection string source. In the shown UserService, this query is the last and
 * most specific check, reached once the role checks have not already granted access.
 */
using Dapper;
using GALBERIX.ISQM.Core.Services;
using GALBERIX.ISQM.Domain;
using System.Data;
using System.Data.SqlClient;
using System;
using System.Threading.Tasks;
using GALBERIX.ISQM.Core.Extensions;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// The repository holds no per-call state, so one instance can serve many calls.
    /// </summary>
    public class UserPermissionRepository : IUserPermissionRepository
    {
        /// <summary>
        /// The connection string is fetched again on every call rather than cached here.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;

        public UserPermissionRepository(IConnectionStringService connectionStringService)
        {
            _connectionStringService = connectionStringService;
        }

        /// <summary>
        /// No entity type is passed, so the entityID is compared against the ID of every listed
        /// table. A match in any one branch is enough to return true, whatever kind of item the ID
        /// belongs to.
        /// </summary>
        public async Task<bool> HasEntityUserPermission(Guid entityID, Guid currentUserID)
        {
            // await using disposes the connection when the method ends. Dapper opens a closed
            // connection for the command and closes it again afterwards.
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());

            // Dapper binds these property names to @currentUserID and @entityID, so renaming
            // either one also means changing the SQL.
            var parameters = new { currentUserID, entityID };

            // Each branch returns the user column of one owner, tester, reviewer, evaluator or
            // creator row for the item. UNION removes duplicate rows: a user who both owns and
            // created a component yields one row, not two. GROUP BY makes the query return no rows
            // at all when nothing matches, instead of a zero. Supporting another kind of item
            // means adding one more UNION branch with a single column.
            var sqlQuery = @"
            SELECT COUNT(*) From(
                        SELECT UserID
                        FROM [dbo].[ComponentOwner] 
                        WHERE UserID = @currentUserID
                           AND ComponentID = @entityID

                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[Component] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID

                    UNION
                        SELECT UserID
                        FROM [dbo].[ObjectiveOwner] 
                        WHERE UserID = @currentUserID
                           AND ObjectiveID = @entityID
                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[Objective] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID

                    UNION
                        SELECT UserID
                        FROM [dbo].[ProcessOwner] 
                        WHERE UserID = @currentUserID
                           AND ProcessID = @entityID

                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[Process] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID

                    UNION
                        SELECT UserID
                        FROM [dbo].[RequirementOwner] 
                        WHERE UserID = @currentUserID
                           AND RequirementID = @entityID

                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[Requirement] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID

                    UNION
                        SELECT UserID
                        FROM [dbo].[ResponseOwner] 
                        WHERE UserID = @currentUserID
                           AND ResponseID = @entityID
                    UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[Response] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID
                    UNION
                        SELECT UserID
                        FROM [dbo].[RiskOwner] 
                        WHERE UserID = @currentUserID
                           AND RiskID = @entityID
                    UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[Risk] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID
                    UNION
                        SELECT UserID
                        FROM [dbo].[TestTester] 
                        WHERE UserID = @currentUserID
                           AND TestID = @entityID
                    UNION
                        SELECT UserID
                        FROM [dbo].[TestReviewer] 
                        WHERE UserID = @currentUserID
                           AND TestID = @entityID   
                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[Test] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID  
                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[Finding] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID
                   UNION
                        SELECT UserID
                        FROM [dbo].[FindingOwner] 
                        WHERE UserID = @currentUserID
                           AND FindingID = @entityID
                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[FindingReviewer] 
                        WHERE UserID = @currentUserID
                           AND FindingID = @entityID
                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[Evaluator] 
                        WHERE UserID = @currentUserID
                           AND EvaluationID = @entityID
                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[Evaluation] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID

                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[RemediationFile] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID

                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[RemediationTestFile] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID
                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[TestFile] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID
                   UNION
                        SELECT CreatedByID as UserID
                        FROM [dbo].[ImportFile] 
                        WHERE CreatedByID = @currentUserID
                           AND ID = @entityID
				      ) 
                AS TempUserIDTable
		        GROUP BY UserID
                     ";

            // ExecuteScalar reads the first column of the first row, and when there are no rows
            // Dapper yields default(int), which is 0. For example, an owner who also created the
            // item gives one unioned row, so the group count is 1.
            var output = connection.ExecuteScalar<int>(sqlQuery
                                                        , parameters
                                                        , commandType: CommandType.Text);

            // The exact count carries no meaning beyond zero versus non-zero, since each group
            // holds at least one row.
            return output != 0;
        }
    }
}
