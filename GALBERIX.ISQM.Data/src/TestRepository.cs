using AutoMapper;
using Dapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Tests, their reviewers (the test owners) and testers. A test hangs under its response through a
    /// 'Parent' relationship (Response → Test); findings point at it through 'Related' relationships
    /// (Finding → Test).
    /// </summary>
    public class TestRepository : ITestRepository
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IValidationService _validationService;
        /// <summary>
        /// Read only by GetNextAvailableIdentifier, for the "IdentifierPrefix:Test" format string.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        private readonly IBaseRepository _baseRepository;
        /// <summary>
        /// Used only through Notify, which filters and skips empty user lists before calling it.
        /// </summary>
        private readonly INotificationRepository _notificationRepository;

        public TestRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService, IValidationService validationService, IConfiguration config,
            IAuditControlChangeRepository auditControlChangeRepository, IBaseRepository baseRepository, INotificationRepository notificationRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _validationService = validationService;
            _config = config;
            _auditControlChangeRepository = auditControlChangeRepository;
            _baseRepository = baseRepository;
            _notificationRepository = notificationRepository;
        }

        #region Private Methods
        /// <summary>
        /// Looks each user up by a linear search of the preloaded permission list; an id with no
        /// permission entry shows as "Unknown", not null.
        /// </summary>
        private void SetUserBaseMetaData(BaseMetadata returnObj, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            returnObj.CreatedByDisplayName = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.CreatedById)?.DisplayName ?? "Unknown";
            returnObj.LastModifiedByDisplayName = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.LastModifiedById)?.DisplayName ?? "Unknown";
        }

        /// <summary>
        /// Reviewer or tester rows as users; rows without a permission entry are dropped (inner join).
        /// </summary>
        private List<TestUser> ToTestUsers<T>(IEnumerable<T> rows, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            // The mapped users are inner-joined to the permissions on UserID, so each user picks
            // up its display name, email and role from its permission row. A user with two
            // permission rows would appear twice, and the result is sorted by display name.
            return _mapper.Map<List<TestUser>>(rows)
                          .Join(existingAppPermissions, user => user.UserID, applicationPermission => applicationPermission.UserId, (user, applicationPermission) =>
                          {
                              user.DisplayName = applicationPermission.DisplayName;
                              user.Email = applicationPermission.Email;
                              user.Role = (Roles)applicationPermission.RoleId;
                              return user;
                          })
                          .OrderBy(user => user.DisplayName)
                          .ToList();
        }

        /// <summary>
        /// Issues its own queries per call (reviewers, testers, parent response, findings), so
        /// building a list of N tests runs these about N times. The context must still be open.
        /// </summary>
        private Test ToDomain(ApplicationContext context, DTOModels.Test dto, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            var returnObj = _mapper.Map<Test>(dto);
            returnObj.Reviewers = ToTestUsers(context.TestReviewers.Where(x => x.TestId == dto.Id).ToList(), existingAppPermissions);
            returnObj.Testers = ToTestUsers(context.TestTesters.Where(x => x.TestId == dto.Id).ToList(), existingAppPermissions);

            // If several Parent links from responses exist, FirstOrDefault takes one with no
            // ordering, and ResponseID follows it. With no link, both stay null.
            returnObj.RelatedResponse = context.ItemRelationships
                .Where(x => x.TargetId == dto.Id && x.SourceType == ItemTypeEnum.Response.EnumToString() && x.RelationshipType == ItemRelationshipTypeEnum.Parent.EnumToString())
                .Join(context.Responses, x => x.SourceId, response => response.Id, (x, response) => new RelatedItem { ItemID = response.Id, Name = response.Name, Identifier = response.Identifier })
                .FirstOrDefault();
            returnObj.ResponseID = returnObj.RelatedResponse?.ItemID;

            // Soft-deleted findings are left out. The ToList before the Select makes the status
            // enum cast and EnumToString run in memory on the loaded findings.
            returnObj.RelatedFindings = context.ItemRelationships
                .Where(x => x.TargetId == dto.Id && x.SourceType == ItemTypeEnum.Finding.EnumToString() && x.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString())
                .Join(context.Findings.Where(finding => !finding.IsDeleted), x => x.SourceId, finding => finding.Id, (x, finding) => finding)
                .ToList()
                .Select(finding => new RelatedFinding { ItemID = finding.Id, Name = finding.Name, Identifier = finding.Identifier, Status = ((FindingStatusEnum)finding.Status).EnumToString() })
                .ToList();
            // FindingID is simply whichever related finding comes first, with no ordering, or null
            // when there are none.
            returnObj.FindingID = returnObj.RelatedFindings.FirstOrDefault()?.ItemID;

            SetUserBaseMetaData(returnObj, existingAppPermissions);
            return returnObj;
        }

        /// <summary>
        /// Replaces the test's reviewers and testers with the given users (null stands for none).
        /// </summary>
        private async Task SaveTestUsers(ApplicationContext context, Guid testId, IEnumerable<UpdateTestUser> reviewers, IEnumerable<UpdateTestUser> testers)
        {
            // The deletions are saved at once, before any user is added. Within AddTest this save
            // also inserts the pending test row, so the new reviewer and tester rows refer to a
            // stored test. The additions below are only tracked, and the caller must save them.
            context.TestReviewers.RemoveRange(context.TestReviewers.Where(x => x.TestId == testId));
            context.TestTesters.RemoveRange(context.TestTesters.Where(x => x.TestId == testId));
            await context.SaveChangesAsync();

            // Duplicate user IDs keep their first entry; for example [A approved, A not approved]
            // yields one row for A, approved. Only UserID, Approved and ApprovedDate are stored.
            foreach (var user in (reviewers ?? new List<UpdateTestUser>()).GroupBy(x => x.UserID).Select(x => x.First()))
                context.TestReviewers.Add(new DTOModels.TestReviewer { TestId = testId, UserId = user.UserID, Approved = user.Approved, ApprovedDate = user.ApprovedDate });
            foreach (var user in (testers ?? new List<UpdateTestUser>()).GroupBy(x => x.UserID).Select(x => x.First()))
                context.TestTesters.Add(new DTOModels.TestTester { TestId = testId, UserId = user.UserID, Approved = user.Approved, ApprovedDate = user.ApprovedDate });
        }

        /// <summary>
        /// Makes the relationships of the given source type into the test match sourceIds; null leaves them as they are.
        /// </summary>
        private void SaveLinks(ApplicationContext context, Guid testId, ItemTypeEnum sourceType, ItemRelationshipTypeEnum relationshipType, List<Guid> sourceIds)
        {
            // Null means leave the links as they are, while an empty list removes every link of
            // this source and relationship type.
            if (sourceIds.IsNull()) return;
            var source = sourceType.EnumToString();
            var relationship = relationshipType.EnumToString();
            var existing = context.ItemRelationships.Where(x => x.TargetId == testId && x.SourceType == source && x.RelationshipType == relationship).ToList();

            // Example: existing sources {A, B} with sourceIds [B, C, C] removes A, keeps B
            // untouched and adds C once, because of Distinct.
            context.ItemRelationships.RemoveRange(existing.Where(x => !sourceIds.Contains(x.SourceId)));
            foreach (var sourceId in sourceIds.Distinct().Where(sourceId => !existing.Any(x => x.SourceId == sourceId)))
                context.ItemRelationships.Add(new DTOModels.ItemRelationship { Id = Guid.NewGuid(), SourceId = sourceId, SourceType = source, TargetId = testId, TargetType = ItemTypeEnum.Test.EnumToString(), RelationshipType = relationship });
        }

        /// <summary>
        /// The list plus the single id; null when both are missing.
        /// </summary>
        private static List<Guid> WithSingle(IEnumerable<Guid> ids, Guid? id)
        {
            // Examples: (empty list, null) gives an empty list, so links are cleared; (null, X)
            // gives [X]; ([X], X) gives [X, X], which SaveLinks reduces with Distinct; (null,
            // null) gives null, so links are left alone.
            if (ids.IsNull() && !id.HasValue) return null;
            return (ids ?? new List<Guid>()).Concat(id.HasValue ? new[] { id.Value } : new Guid[0]).ToList();
        }

        private static List<UpdateTestUser> ToUpdateTestUsers(IEnumerable<NewUser> users)
        {
            // Null stays null, which SaveTestUsers treats as no users. Approved and ApprovedDate
            // keep their defaults for new users.
            return users?.Select(user => new UpdateTestUser { UserID = user.UserID, IsPrimary = user.IsPrimary }).ToList();
        }

        /// <summary>
        /// Does not begin or commit a transaction; the callers wrap it in theirs. CreatedDate is
        /// set to the same UTC instant as LastModifiedDate.
        /// </summary>
        private async Task<DTOModels.Test> AddTest(ApplicationContext context, NewTest newTest, Guid myUserID)
        {
            DTOModels.Test newDTO = _mapper.Map<DTOModels.Test>(newTest);
            newDTO.Id = Guid.NewGuid();
            newDTO.CreatedById = myUserID;
            newDTO.LastModifiedById = myUserID;
            newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
            newDTO.CreatedDate = newDTO.LastModifiedDate;

            await context.Tests.AddAsync(newDTO);
            // SaveTestUsers saves once internally, which writes the test row before the user rows
            // are staged.
            await SaveTestUsers(context, newDTO.Id, ToUpdateTestUsers(newTest.Reviewers), ToUpdateTestUsers(newTest.Testers));
            // Passing an empty list rather than null means a missing ResponseID stores no parent
            // link.
            SaveLinks(context, newDTO.Id, ItemTypeEnum.Response, ItemRelationshipTypeEnum.Parent, WithSingle(new List<Guid>(), newTest.ResponseID));
            // The finding links are the ids of RelatedFindings plus FindingID. If both are null,
            // nothing is linked.
            SaveLinks(context, newDTO.Id, ItemTypeEnum.Finding, ItemRelationshipTypeEnum.Related, WithSingle(newTest.RelatedFindings?.Select(x => x.ItemID), newTest.FindingID));
            await context.SaveChangesAsync();
            return newDTO;
        }

        /// <summary>
        /// A user who is both reviewer and tester appears twice here; Notify's Distinct removes the
        /// repeat.
        /// </summary>
        private static IEnumerable<Guid> TestUserIDs(Test test)
        {
            return test.Reviewers.Concat(test.Testers).Select(user => user.UserID);
        }

        /// <summary>
        /// Users are kept only if they have a permission entry. In UpdateTest the list may be empty
        /// after Except, and then nothing is sent.
        /// </summary>
        private async Task Notify(IEnumerable<Guid> userIDs, Test test, NotificationTriggerConditionEnum trigger, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            // An empty list would notify every user, so only known users are passed and only when there are any.
            var usersToNotify = userIDs.Distinct().Where(userID => existingAppPermissions.Any(x => x.UserId == userID)).ToList();
            if (usersToNotify.Count > 0)
                await _notificationRepository.CreateUserNotification(usersToNotify, test, NotificationTypeEnum.Test, trigger, null);
        }

        /// <summary>
        /// Rows come one per item and owner. Each item is mapped from the first row with its ID,
        /// and its Owners are collected from all rows with that ID.
        /// </summary>
        private IEnumerable<Domain.AdminContentSearch.RelatedItemRow> ResolveDomainResult(IEnumerable<DTOModels.RelatedItemRow> dtoResult, Guid? primaryOwnerID, Guid? ownerID)
        {
            var domainResult = dtoResult.GroupBy(x => x.ID).Select(x => _mapper.Map<Domain.AdminContentSearch.RelatedItemRow>(x.First())).ToList();
            foreach (var item in domainResult)
                item.Owners = dtoResult.Where(x => x.ID == item.ID)
                                       .Select(o => new Owner { UserID = o.OwnerID, IsPrimary = o.IsPrimary, DisplayName = o.DisplayName, Email = o.Email })
                                       .OrderBy(x => x.DisplayName);

            // Because && binds tighter than ||, a primary owner filter P keeps an item only if
            // some owner is P with IsPrimary set, and an owner filter O needs a non-primary owner
            // O. Test and finding rows carry IsPrimary 0, so with a primary owner filter only
            // responses can match. The sort puts Finding, Response and Test in that order.
            return domainResult.Where(f => f.Owners.Any(o => primaryOwnerID == null || o.UserID == primaryOwnerID && o.IsPrimary) &&
                                           f.Owners.Any(o => ownerID == null || o.UserID == ownerID && !o.IsPrimary))
                               .OrderBy(x => x.TypeLabel).ThenBy(x => x.Name).ToList();
        }

        /// <summary>
        /// userIds stays an IQueryable, so the filter runs as one database query. Each user appears
        /// once, with IsPrimary always false, whatever the number of tests they are on.
        /// </summary>
        private static List<Owner> GetOwners(ApplicationContext context, IQueryable<Guid> userIds)
        {
            return context.ApplicationPermissions
                          .Where(applicationPermission => userIds.Contains(applicationPermission.UserId))
                          .Select(applicationPermission => new Owner { DisplayName = applicationPermission.DisplayName, Email = applicationPermission.Email, UserID = applicationPermission.UserId, IsPrimary = false })
                          .OrderBy(x => x.DisplayName)
                          .ToList();
        }
        #endregion

        /// <summary>
        /// The user ID is fetched before the try block. If that call fails, the transaction is
        /// disposed uncommitted and nothing is written.
        /// </summary>
        public async Task<Test> CreateTest(NewTest newTest)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var myUserID = await _identityService.GetMyUserID();
            DTOModels.Test newDTO;
            try
            {
                newDTO = await AddTest(context, newTest, myUserID);
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                await transaction.RollbackAsync();
                throw;
            }

            // The rebuild reads committed data through the same context, so the returned test
            // includes the users and links just saved.
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            var returnObj = ToDomain(context, newDTO, existingAppPermissions);

            // Reviewers and testers are notified only after the commit; a notification or audit
            // failure throws but does not undo the insert.
            await Notify(TestUserIDs(returnObj), returnObj, NotificationTriggerConditionEnum.Test_Created, existingAppPermissions);
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj);
            return returnObj;
        }

        /// <summary>
        /// Like the other batch creates, a test whose name already exists in the period is returned as stored.
        /// </summary>
        public async Task<IEnumerable<Test>> BatchCreateTests(IEnumerable<NewTest> newTests)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var myUserID = await _identityService.GetMyUserID();
            // The period is taken from the first new test, so an empty batch throws and every test
            // is matched against that one period. Names are compared case-sensitively against
            // tests stored before the call; existingTests is not updated, so a name repeated
            // within the batch is inserted each time.
            var existingTests = await context.Tests.Where(test => test.EvaluationPeriodId == newTests.First().EvaluationPeriodID && !test.IsDeleted).ToListAsync();
            var dtos = new List<DTOModels.Test>();
            try
            {
                foreach (var newTest in newTests)
                    dtos.Add(existingTests.FirstOrDefault(test => test.Name.Equals(newTest.Name)) ?? await AddTest(context, newTest, myUserID));
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                await transaction.RollbackAsync();
                throw;
            }

            var existingAppPermissions = context.ApplicationPermissions.ToList();
            var tests = dtos.Select(dto => ToDomain(context, dto, existingAppPermissions)).ToList();
            // Notifications go only to tests inserted by this call, while the audit batch receives
            // every returned test, including ones that already existed.
            foreach (var test in tests.Where(test => !existingTests.Any(existing => existing.Id == test.ID)))
                await Notify(TestUserIDs(test), test, NotificationTriggerConditionEnum.Test_Created, existingAppPermissions);

            await _auditControlChangeRepository.BatchLogEntityChanges(AuditChangeTypeEnum.Create, tests);
            return tests;
        }

        /// <summary>
        /// Soft delete only flags the row and keeps users and links. Hard delete removes reviewers,
        /// testers, every relationship where the test is source or target, and the row itself.
        /// There is no catch here: if saving fails, the transaction is disposed without committing.
        /// </summary>
        public async Task DeleteTest(Guid id, bool softDelete = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var existing = await context.Tests.FirstOrDefaultAsync(test => test.Id == id);
            if (existing.IsNull()) throw new NotFoundException();

            // A separate snapshot of the row before the change, used as the audit's old state
            // while the tracked entity is modified.
            var existingUnmodified = _mapper.Map<DTOModels.Test>(existing);
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            // Built before any removal, so notifications can still reach the reviewers and testers
            // after a hard delete erases them.
            var deletedTest = ToDomain(context, existing, existingAppPermissions);

            if (softDelete)
            {
                existing.LastModifiedById = await _identityService.GetMyUserID();
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                existing.IsDeleted = true;
            }
            else
            {
                context.TestReviewers.RemoveRange(context.TestReviewers.Where(x => x.TestId == id));
                context.TestTesters.RemoveRange(context.TestTesters.Where(x => x.TestId == id));
                context.ItemRelationships.RemoveRange(context.ItemRelationships.Where(x => x.SourceId == id || x.TargetId == id));
                context.Tests.Remove(existing);
                // Set to null so that the audit records no new state for a hard delete.
                existing = null;
            }

            await context.SaveChangesAsync();
            await transaction.CommitAsync();

            await Notify(TestUserIDs(deletedTest), deletedTest, NotificationTriggerConditionEnum.Item_Deleted, existingAppPermissions);
            await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        /// <summary>
        /// Runs without a transaction and looks the row up by primary key whether or not it is
        /// deleted. The audit entry is written before the save, and LastModified fields are left
        /// unchanged.
        /// </summary>
        public async Task RestoreTest(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            var existing = await context.Tests.FindAsync(id);
            if (existing == null) throw new NotFoundException();

            var existingUnmodified = _mapper.Map<DTOModels.Test>(existing);
            existing.IsDeleted = false;

            // Update marks every property of the entity as modified, not only IsDeleted.
            context.Tests.Update(existing);
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Restore, existing, existingUnmodified);
            await context.SaveChangesAsync();
        }

        public async Task<Test> GetTest(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // There is no IsDeleted filter, so a soft-deleted test is still returned.
            var existing = await context.Tests.FirstOrDefaultAsync(test => test.Id == id);
            if (existing.IsNull()) throw new NotFoundException();

            return ToDomain(context, existing, context.ApplicationPermissions.ToList());
        }

        /// <summary>
        /// Trimmed tests carry only their own fields (no users, relationships or display names).
        /// </summary>
        public async Task<IEnumerable<Test>> GetAllTests(Guid evaluationPeriodID, bool isTrimmed = false)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Identifiers are sorted as strings, so a counter of 10 sorts before 2.
            var existing = await context.Tests.Where(test => test.EvaluationPeriodId == evaluationPeriodID && !test.IsDeleted).OrderBy(test => test.Identifier).ToListAsync();
            if (isTrimmed) return _mapper.Map<List<Test>>(existing);

            var existingAppPermissions = context.ApplicationPermissions.ToList();
            return existing.Select(test => ToDomain(context, test, existingAppPermissions)).ToList();
        }

        /// <summary>
        /// The owners of tests are their reviewers.
        /// </summary>
        public async Task<List<Owner>> GetAllTestOwners(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // testIds is composed into the owners query, so the owner list is fetched in a single
            // database round trip.
            var testIds = context.Tests.Where(test => test.EvaluationPeriodId == evaluationPeriodID && !test.IsDeleted).Select(test => test.Id);
            return GetOwners(context, context.TestReviewers.Where(x => testIds.Contains(x.TestId)).Select(x => x.UserId));
        }

        public async Task<List<Owner>> GetAllTesters(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            var testIds = context.Tests.Where(test => test.EvaluationPeriodId == evaluationPeriodID && !test.IsDeleted).Select(test => test.Id);
            return GetOwners(context, context.TestTesters.Where(x => testIds.Contains(x.TestId)).Select(x => x.UserId));
        }

        /// <summary>
        /// Reviewers and testers are replaced by the given lists; the parent response follows ResponseID; related
        /// findings (with FindingID) are replaced when given.
        /// </summary>
        public async Task UpdateTest(UpdateTest test)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var existing = await context.Tests.FirstOrDefaultAsync(x => x.Id == test.ID);
            if (existing.IsNull()) throw new NotFoundException();

            var existingUnmodified = _mapper.Map<DTOModels.Test>(existing);
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            var returnOld = ToDomain(context, existing, existingAppPermissions);
            // Called with the incoming data and the stored state before anything changes. If it
            // throws, the transaction is disposed uncommitted.
            _validationService.ValidateBaseMetadata(test, returnOld);

            try
            {
                // The mapping overwrites the tracked entity. The creator fields are then put back
                // from the snapshot, so an update cannot change who created the test or when.
                _mapper.Map(test, existing);
                existing.CreatedById = existingUnmodified.CreatedById;
                existing.CreatedDate = existingUnmodified.CreatedDate;
                existing.LastModifiedById = await _identityService.GetMyUserID();
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();

                // Unlike the finding links, a null list here clears every reviewer or tester.
                await SaveTestUsers(context, existing.Id, test.Reviewers, test.Testers);
                // A null ResponseID removes any existing parent link.
                SaveLinks(context, existing.Id, ItemTypeEnum.Response, ItemRelationshipTypeEnum.Parent, WithSingle(new List<Guid>(), test.ResponseID));
                // Findings change only if RelatedFindings or FindingID is given; if both are null,
                // the links stay as they are.
                SaveLinks(context, existing.Id, ItemTypeEnum.Finding, ItemRelationshipTypeEnum.Related, WithSingle(test.RelatedFindings?.Select(x => x.ItemID), test.FindingID));
                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                await transaction.RollbackAsync();
                throw;
            }

            var returnObj = ToDomain(context, existing, existingAppPermissions);
            // Only newly added users are notified. Except is a distinct set difference, so old {A,
            // B} and new {B, C} notify C alone.
            await Notify(TestUserIDs(returnObj).Except(TestUserIDs(returnOld)), returnObj, NotificationTriggerConditionEnum.Test_ReviewerTesterAdded, existingAppPermissions);
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Update, existing, existingUnmodified);
        }

        public async Task<IEnumerable<Domain.AdminContentSearch.ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString)
        {
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            var parameters = new { name = searchString, EvaluationPeriodID = evaluationPeriodID };
            // A null search string matches every name. Otherwise the text is placed between %
            // wildcards, and any % or _ it contains also acts as a LIKE wildcard.
            return await connection.QueryAsync<Domain.AdminContentSearch.ListItem>(@"
                   select t.ID as ItemID, t.Name
                   from Test t
                   where (@name IS NULL OR t.Name like '%' + @name + '%')
                        and t.EvaluationPeriodID = @EvaluationPeriodID
                        and t.IsDeleted = 0
                   order by t.Name asc
                ", parameters, commandType: CommandType.Text);
        }

        /// <summary>
        /// The test, its parent response and the findings related to it, each with its owners (for a test: its reviewers).
        /// </summary>
        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            // Because ApplicationPermission is inner-joined on the owner's UserID, an item with no
            // owner who has a permission row produces no row at all. UNION also removes exact
            // duplicate rows across the three parts.
            var dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(@"
                select t.ID, 'Test' as TypeLabel, 'Test' as Type, t.Name, t.Description, tr.UserID as OwnerID, 0 as IsPrimary, ap.DisplayName, ap.Email, t.LastModifiedDate as LastActivityDateTime
                from Test t
                    left join TestReviewer tr on t.ID = tr.TestID
                    join ApplicationPermission ap on tr.UserID = ap.UserId
                where t.ID = @itemID
                    and t.IsDeleted = 0

                union

                select r.ID, 'Response' as TypeLabel, 'Response' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                from Response r
                    left join ResponseOwner ro on r.ID = ro.ResponseID
                    join ApplicationPermission ap on ro.UserID = ap.UserId
                    inner join ItemRelationship ir on ir.SourceID = r.ID and ir.RelationshipType = 'Parent'
                where ir.TargetID = @itemID
                    and r.IsDeleted = 0

                union

                select f.ID, 'Finding' as TypeLabel, 'Finding' as Type, f.Name, f.Description, fo.UserID as OwnerID, 0 as IsPrimary, ap.DisplayName, ap.Email, f.LastModifiedDate as LastActivityDateTime
                from Finding f
                    left join FindingOwner fo on f.ID = fo.FindingID
                    join ApplicationPermission ap on fo.UserID = ap.UserId
                    inner join ItemRelationship ir on ir.SourceID = f.ID and ir.RelationshipType = 'Related'
                where ir.TargetID = @itemID
                    and f.IsDeleted = 0
            ", new { itemID }, commandType: CommandType.Text);

            return ResolveDomainResult(dtoResult, primaryOwnerID, ownerID);
        }

        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            // Only tests in the period are returned, one row per reviewer, and they are then
            // grouped and filtered like the related-item search.
            var dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(@"
                select t.ID, 'Test' as TypeLabel, 'Test' as Type, t.Name, t.Description, tr.UserID as OwnerID, 0 as IsPrimary, ap.DisplayName, ap.Email, t.LastModifiedDate as LastActivityDateTime
                from Test t
                    left join TestReviewer tr on t.ID = tr.TestID
                    join ApplicationPermission ap on tr.UserID = ap.UserId
                where t.EvaluationPeriodID = @evaluationPeriodID
                    and t.IsDeleted = 0
            ", new { evaluationPeriodID }, commandType: CommandType.Text);

            return ResolveDomainResult(dtoResult, primaryOwnerID, ownerID);
        }

        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Identifiers of soft-deleted tests are not loaded, so they can be issued again.
            var foundIdentifiers = context.Tests.Where(test => test.EvaluationPeriodId == evaluationPeriodID && !test.IsDeleted).Select(test => test.Identifier).ToList();
            var identifierCounter = 1;

            while (true)
            {
                // The configured format receives the counter as {0}. If the key is missing,
                // string.Format throws on a null format. Without a {0} placeholder every candidate
                // is the same string, and the loop would not end if that string is taken.
                var nextIdentifier = string.Format(_config["IdentifierPrefix:Test"], identifierCounter.ToString());
                // The match ignores case, and the counter climbs until it finds a gap: with
                // counters 1, 2 and 4 in use, it returns the string for 3.
                if (foundIdentifiers.Any(x => x != null && x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
                {
                    identifierCounter++;
                    continue;
                }

                return nextIdentifier;
            }
        }

        public async Task<bool> HasRelatedItems(Guid id)
        {
            // Delegates to the shared repository, with the Test item type.
            return await _baseRepository.HasRelatedItems(id, ItemTypeEnum.Test);
        }
    }
}
