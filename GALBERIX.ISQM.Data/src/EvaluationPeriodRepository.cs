/*
 * Stores and manages evaluation periods in the application database: creating them, reading one or
 * a page of them, updating, freezing and unfreezing, soft or hard deleting, restoring, and
 * checking for overlapping ranges, the current period and remaining child items. Most methods open
 * a fresh ApplicationContext for the call, load the period row, stamp the current user and UTC
 * time as last modifier, save, and then send a notification or write an audit entry through the
 * injected repositories. Update, freeze, unfreeze, delete and restore map a copy of the row's old
 * state before changing it, so the audit log gets both the old and the new values. Hard deletion
 * bypasses Entity Framework and runs one raw SQL batch through Dapper over every table tied to the
 * period. Creator and modifier display names come from the ApplicationPermissions table, matched
 * by user ID.
 */
using AutoMapper;
using Dapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Read;
using Microsoft.AspNetCore.Http;
using System.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// The <see cref="EvaluationPeriod"/> repository.
    /// </summary>
    public partial class EvaluationPeriodRepository : IEvaluationPeriodRepository
    {
        /// <summary>
        /// Supplies the connection string both for the ApplicationContext instances and for the raw
        /// SqlConnection batches used by the hard delete and identifier lookups.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IValidationService _validationService;
        private readonly IComponentRepository _componentRepository;
        private readonly ICitationRepository _citationRepository;
        private readonly IObjectiveRepository _objectiveRepository;
        private readonly IProcessRepository _processRepository;
        private readonly IRequirementRepository _requirementRepository;
        private readonly IRiskRepository _riskRepository;
        private readonly IResponseRepository _responseRepository;
        private readonly ITestRepository _testRepository;
        private readonly IFindingRepository _findingRepository;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        private readonly IDefaultRepository _defaultRepository;
        /// <summary>
        /// Read only when building a link, so that code needs a live HTTP request to take the
        /// scheme and host from.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationSettingRepository _applicationSettingRepository;
        private readonly INotificationRepository _notificationRepository;
        /// <summary>
        /// Turns the message keys below into localized text, which is passed into the
        /// UpdateConflictException messages.
        /// </summary>
        private IStringLocalizer<SharedTranslations> _sharedLocalizer;


        /// <summary>
        /// These are resource keys looked up through _sharedLocalizer, not the text users see.
        /// </summary>
        private const string TEXT_YES = "TEXT_YES";
        private const string TEXT_NO = "TEXT_NO";
        private const string TEXT_EVALUATION_PERIOD_FROZEN = "TEXT_EVALUATION_PERIOD_FROZEN";
        private const string TEXT_EVALUATION_PERIOD_FREEZE_CONDITIONS_NOT_MET = "TEXT_EVALUATION_PERIOD_FREEZE_CONDITIONS_NOT_MET";
        private const string TEXT_EVALUATION_PERIOD_CURRENT = "TEXT_EVALUATION_PERIOD_CURRENT";
        private const string TEXT_TESTS_DERIVED_FROM_EVALUATION_PERIOD = "TEXT_TESTS_DERIVED_FROM_EVALUATION_PERIOD";

        /// <summary>
        /// Constructor of <see cref="EvaluationPeriodRepository"/>.
        /// </summary>
        public EvaluationPeriodRepository(IConnectionStringService connectionStringService, IMapper mapper, IValidationService validationService, IAuditControlChangeRepository auditControlChangeRepository, IStringLocalizer<SharedTranslations> sharedLocalizer, IRequirementRepository requirementRepository, IComponentRepository componentRepository, ICitationRepository citationRepository, IObjectiveRepository objectiveRepository, IProcessRepository processRepository, IRiskRepository riskRepository, IResponseRepository responseRepository, ITestRepository testRepository, IFindingRepository findingRepository, IDefaultRepository defaultRepository, IIdentityService identityService, IHttpContextAccessor httpContextAccessor, IApplicationSettingRepository applicationSettingRepository, INotificationRepository notificationRepository)
        {
            // The constructor only stores its dependencies; each method opens and disposes its own
            // context, so no connection or change tracker is held between calls.
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _validationService = validationService;
            _auditControlChangeRepository = auditControlChangeRepository;
            _sharedLocalizer = sharedLocalizer;
            _requirementRepository = requirementRepository;
            _componentRepository = componentRepository;
            _citationRepository = citationRepository;
            _objectiveRepository = objectiveRepository;
            _processRepository = processRepository;
            _riskRepository = riskRepository;
            _responseRepository = responseRepository;
            _testRepository = testRepository;
            _findingRepository = findingRepository;
            _defaultRepository = defaultRepository;
            _identityService = identityService;
            _httpContextAccessor = httpContextAccessor;
            _applicationSettingRepository = applicationSettingRepository;
            _notificationRepository = notificationRepository;
        }

        /// <summary>
        /// Fills the two display-name fields in place by matching the creator and last-modifier IDs
        /// against the already loaded permission list; a user with no permission row gets "Unknown"
        /// rather than null.
        /// </summary>
        private void SetUserBaseMetaData(EvaluationPeriod returnObj, IEnumerable<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            var createdBy = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.CreatedById);
            returnObj.CreatedByDisplayName = createdBy?.DisplayName ?? "Unknown";

            var lastModifiedBy = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.LastModifiedById);
            returnObj.LastModifiedByDisplayName = lastModifiedBy?.DisplayName ?? "Unknown";
        }

        /// <summary>
        /// Builds an absolute link to the item view page from the current request's scheme and
        /// host, with the item type as its enum string and the item ID in the query. Accessing
        /// HttpContext.Request means it can only run while a request is being handled.
        /// </summary>
        private string SetLinkToDetailPage(ItemTypeEnum itemType, Guid itemID)
        {
            var request = _httpContextAccessor.HttpContext.Request;
            var appUrl = string.Format("{0}://{1}", request.Scheme, request.Host);
            return string.Format("{0}/item/view?itemType={1}&itemID={2}", appUrl, itemType.EnumToString(), itemID.ToString());
        }
        /// <summary>
        /// Removes a period and everything in it in one SQL batch; DeleteEvaluationPeriod calls it
        /// for hard deletes, and it refuses the period that GetCurrentEvaluationPeriodId reports as
        /// current.
        /// </summary>
        private async Task HardDeleteAllEvaluationPeriodRelatedData(Guid id)
        {

            // This connection is separate from the caller's ApplicationContext, so the batch does
            // not run inside the caller's transaction.
            await using var connection = new SqlConnection(this._connectionStringService.GetApplicationConnectionString());

            // Statement order matters: ItemRelationship rows go first, and every link table
            // (owners, citations, files, reviewers and so on) is cleared before its parent table.
            // The IN subqueries find the link rows through the parent's EvaluationPeriodID, so a
            // parent deleted first would leave its link rows behind. The final Citation delete is
            // not limited to this period: it removes every citation in the database that no
            // objective or requirement refers to any more.
            string sqlRaw = $@"
                        DELETE FROM ItemRelationship WHERE
                        SourceID IN (
	                        SELECT ID FROM Component WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Evaluation WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Finding WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM ImportFile WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Objective WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Process WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Requirement WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Response WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Risk WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Test WHERE EvaluationPeriodID = @eval_period_id
                        ) OR
                        TargetID IN (
	                        SELECT ID FROM Component WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Evaluation WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Finding WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM ImportFile WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Objective WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Process WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Requirement WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Response WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Risk WHERE EvaluationPeriodID = @eval_period_id
	                        UNION
	                        SELECT ID FROM Test WHERE EvaluationPeriodID = @eval_period_id
                        )


                        DELETE FROM ComponentOwner WHERE ComponentID IN( SELECT ID FROM Component WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM Component WHERE EvaluationPeriodID = @eval_period_id
                        DELETE FROM EvaluationComponent WHERE EvaluationID IN( SELECT ID FROM Evaluation WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM Evaluator WHERE EvaluationID IN( SELECT ID FROM Evaluation WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM Evaluation WHERE EvaluationPeriodID = @eval_period_id
                        DELETE FROM FindingOwner WHERE FindingID IN( SELECT ID FROM Finding WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM FindingReviewer WHERE FindingID IN( SELECT ID FROM Finding WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM RemediationFile WHERE FindingID IN( SELECT ID FROM Finding WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM RemediationTestFile WHERE FindingID IN( SELECT ID FROM Finding WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM Finding WHERE EvaluationPeriodID = @eval_period_id
                        DELETE FROM ImportFile WHERE EvaluationPeriodID = @eval_period_id
                        DELETE FROM ObjectiveCitation WHERE ObjectiveID IN( SELECT ID FROM Objective WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM ObjectiveOwner WHERE ObjectiveID IN( SELECT ID FROM Objective WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM ObjectiveStandard WHERE ObjectiveID IN( SELECT ID FROM Objective WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM Objective WHERE EvaluationPeriodID = @eval_period_id
                        DELETE FROM ProcessOwner WHERE ProcessID IN( SELECT ID FROM Process WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM Process WHERE EvaluationPeriodID = @eval_period_id
                        DELETE FROM RequirementCitation WHERE RequirementID IN( SELECT ID FROM Requirement WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM RequirementOwner WHERE RequirementID IN( SELECT ID FROM Requirement WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM RequirementStandard WHERE RequirementID IN( SELECT ID FROM Requirement WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM Requirement WHERE EvaluationPeriodID = @eval_period_id
                        DELETE FROM ResponseOwner WHERE ResponseID IN( SELECT ID FROM Response WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM Response WHERE EvaluationPeriodID = @eval_period_id
                        DELETE FROM RiskOwner WHERE RiskID IN( SELECT ID FROM Risk WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM Risk WHERE EvaluationPeriodID = @eval_period_id
                        DELETE FROM TestFile WHERE TestID IN( SELECT ID FROM Test WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM TestReviewer WHERE TestID IN( SELECT ID FROM Test WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM TestTester WHERE TestID IN( SELECT ID FROM Test WHERE EvaluationPeriodID = @eval_period_id)
                        DELETE FROM Test WHERE EvaluationPeriodID = @eval_period_id

                        DELETE FROM Citation WHERE ID NOT IN (
	                        SELECT CitationID FROM ObjectiveCitation
	                        UNION
	                        SELECT CitationID FROM RequirementCitation
                        )

                     ";
            // Blocks on the async call with .Result; the current period is refused before anything
            // is deleted, any other period goes with its child data.
            var currentID = this.GetCurrentEvaluationPeriodId().Result;
            //To prevent deleting an actually current evaluation period
            if (currentID.Equals(id)) throw new UpdateConflictException(_sharedLocalizer[TEXT_EVALUATION_PERIOD_CURRENT]);
            // The period row itself is appended last, after every child row, and only once the
            // current-period check has passed.
            sqlRaw += " DELETE FROM EvaluationPeriod WHERE ID = @eval_period_id";
            
            // One parameter object serves every statement in the batch, since each refers to
            // @eval_period_id.
            var parameters = new { eval_period_id = id };


            // The whole batch runs as a single command text; the scalar result is not used.
            connection.ExecuteScalar<int>(sqlRaw, parameters, null, null, CommandType.Text);
        }

        /// <summary>
        /// Looks up a display identifier for an item of any of eight item types by searching each
        /// table for the given ID. Returns null when no table holds it.
        /// </summary>
        private async Task<string> GetEntitySystemIdentifier(Guid entityID)
        {

            await using var connection = new SqlConnection(this._connectionStringService.GetApplicationConnectionString());

            var parameters = new
            {
                entityID
            };

            // Component stores a number rather than an identifier, so it is cast to nvarchar to
            // match the string columns of the other branches. UNION also drops duplicate values.
            var result = @"
                        SELECT CAST(Number as nvarchar) as Identifier
                        FROM Component 
                        WHERE ID = @entityID

                   UNION
                        SELECT Identifier
                        FROM Objective
                        WHERE ID = @entityID

                   UNION
                        SELECT Identifier
                        FROM Process 
                        WHERE ID = @entityID

                   UNION
                        SELECT Identifier
                        FROM Requirement 
                        WHERE ID = @entityID

                    UNION
                        SELECT Identifier
                        FROM Response 
                        WHERE ID = @entityID

                    UNION
                        SELECT Identifier
                        FROM Risk 
                        WHERE ID = @entityID
 
                   UNION
                        SELECT Identifier
                        FROM Test 
                        WHERE ID = @entityID  

                   UNION
                        SELECT Identifier
                        FROM Finding 
                        WHERE ID = @entityID
                     ";

            // ExecuteScalar reads the first column of the first row, so with a Guid present in
            // only one table the single match is returned.
            var output = connection.ExecuteScalar<string>(result, parameters, null, null, CommandType.Text);

            return output;
        }

        /// <summary>
        /// Same search across the eight item tables as GetEntitySystemIdentifier, but it returns
        /// the item's Name; null when the ID is in none of them.
        /// </summary>
        private async Task<string> GetEntityName(Guid entityID)
        {

            await using var connection = new SqlConnection(this._connectionStringService.GetApplicationConnectionString());

            var parameters = new
            {
                entityID
            };

            var result = @"
                        SELECT Name
                        FROM Component 
                        WHERE ID = @entityID

                   UNION
                        SELECT Name
                        FROM Objective
                        WHERE ID = @entityID

                   UNION
                        SELECT Name
                        FROM Process 
                        WHERE ID = @entityID

                   UNION
                        SELECT Name
                        FROM Requirement 
                        WHERE ID = @entityID

                    UNION
                        SELECT Name
                        FROM Response 
                        WHERE ID = @entityID

                    UNION
                        SELECT Name
                        FROM Risk 
                        WHERE ID = @entityID
 
                   UNION
                        SELECT Name
                        FROM Test 
                        WHERE ID = @entityID  

                   UNION
                        SELECT Name
                        FROM Finding 
                        WHERE ID = @entityID
                     ";

            // Returns the name from the first row found, or null when no row matched.
            var output = connection.ExecuteScalar<string>(result, parameters, null, null, CommandType.Text);

            return output;
        }

        /// <summary>
        /// Maps the new period to a database row, gives it a new ID, stamps creator and modifier,
        /// saves it, and only then sends the creation notification and audit entry. A failure at
        /// any step is traced and rethrown.
        /// </summary>
        public async Task<EvaluationPeriod> CreateEvaluationPeriod(NewEvaluationPeriod newEvaluationPeriod)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            try
            {
                var myUserID = await _identityService.GetMyUserID();
                // All permission rows are loaded so SetUserBaseMetaData can resolve display names
                // without further queries.
                var existingAppPermissions = context.ApplicationPermissions.ToList();
                var newDTO = _mapper.Map<DTOModels.EvaluationPeriod>(newEvaluationPeriod);
                newDTO.Id = Guid.NewGuid();
                // Moves the end date to the last second of its day: an input at midnight becomes
                // 23:59:59 on that day. Unlike UpdateEvaluationPeriod, the time of day is not cut
                // off first, so an input at 12:00 would end at 11:59:59 on the following day.
                newDTO.EndDate = newEvaluationPeriod.EndDate.AddDays(1).AddSeconds(-1);
                newDTO.CreatedById = myUserID;
                newDTO.LastModifiedById = myUserID;
                newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
                // Created and last-modified times share one UTC value, so a new row shows no later
                // modification.
                newDTO.CreatedDate = newDTO.LastModifiedDate;

                // The returned object is mapped from the row before saving; it already holds the
                // generated ID and the adjusted end date.
                var returnObj = _mapper.Map<EvaluationPeriod>(newDTO);
                SetUserBaseMetaData(returnObj, existingAppPermissions);

                await context.EvaluationPeriods.AddAsync(newDTO);

                await context.SaveChangesAsync();

                // The notification name is the trigger enum's text with underscores turned into
                // spaces and passed through ToSentence. The saved period is passed with it.
                await _notificationRepository.CreateNotification(new NewNotification()
                {
                    Name = NotificationTriggerConditionEnum.EvaluationPeriod_Created.EnumToString().Replace('_', ' ').ToSentence(),
                    NotificationType = NotificationTypeEnum.EvaluationPeriod,
                    NotificationTriggerCondition = NotificationTriggerConditionEnum.EvaluationPeriod_Created
                },returnObj);

                // Audit logging comes last, after the save and the notification, so an entry is
                // only written for a period that was stored.
                await _auditControlChangeRepository.LogEntityChange<EvaluationPeriod>(AuditChangeTypeEnum.Create, returnObj);
                return returnObj;
            }
            catch (Exception exception)
            {
                // Writes the exception to the trace listeners, and the bare throw rethrows it with
                // its original stack trace.
                Trace.WriteLine(exception);
                throw;
            }
        }

        /// <summary>
        /// Freezes a period only if it has at least one non-deleted evaluation and the latest of
        /// them is dated on the period's end day; otherwise it throws UpdateConflictException with
        /// the freeze-conditions message.
        /// </summary>
        public async Task FreezeEvaluationPeriod(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var existing = await context.EvaluationPeriods.FindAsync(id);

            // FindAsync also returns soft-deleted rows, so a deleted period can be frozen too;
            // NotFoundException is thrown only when no row has the ID.
            if (existing.IsNull()) throw new NotFoundException();

            var evaluations = context.Evaluations.Where(x => !x.IsDeleted && x.EvaluationPeriodId == id).ToList();
            if (evaluations.Count.IsZero())
            {
                throw new UpdateConflictException(_sharedLocalizer[TEXT_EVALUATION_PERIOD_FREEZE_CONDITIONS_NOT_MET]);
            }

            // Sorting by AsAtDate and taking the last element picks the most recent evaluation;
            // the Count check above keeps Last from running on an empty list.
            var lastEvaluation = evaluations.OrderBy(evaluation => evaluation.AsAtDate).Last();
            // Comparing short date strings ignores the time of day: an evaluation at 09:00 on the
            // end day matches an end date stored as 23:59:59 on that day, but one dated a day
            // earlier does not.
            var freezeRequirementNotMet = lastEvaluation.AsAtDate.ToShortDateString() != existing.EndDate.ToShortDateString();
            if (freezeRequirementNotMet)
            {
                throw new UpdateConflictException(_sharedLocalizer[TEXT_EVALUATION_PERIOD_FREEZE_CONDITIONS_NOT_MET]);
            }

            // Maps a copy of the row before any change, so the audit entry can show the old state
            // next to the new one.
            var existingUnmodified = _mapper.Map<DTOModels.EvaluationPeriod>(existing);
            existing.LastModifiedById = await _identityService.GetMyUserID();
            existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
            // This sets the flag, so a period frozen already stays frozen; UnFreeze clears it.
            existing.IsFrozen = true;
            context.EvaluationPeriods.Update(existing);
            await context.SaveChangesAsync();

            // A lock notification is sent for freezing; unfreezing sends none.
            await _notificationRepository.CreateNotification(new NewNotification()
            {
                Name = NotificationTriggerConditionEnum.EvaluationPeriod_Locked.EnumToString().Replace('_', ' ').ToSentence(),
                NotificationType = NotificationTypeEnum.EvaluationPeriod,
                NotificationTriggerCondition = NotificationTriggerConditionEnum.EvaluationPeriod_Locked
            },existing);

            // The audit entry records the freeze with the changed row and the copy of the old row.
            await _auditControlChangeRepository.LogEntityChange<DTOModels.EvaluationPeriod>(AuditChangeTypeEnum.Freeze, existing, existingUnmodified);
        }

        /// <summary>
        /// Clears the frozen flag without any preconditions and without checking whether the period
        /// was frozen; the change is saved and audited but no notification is sent.
        /// </summary>
        public async Task UnFreezeEvaluationPeriod(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var existing = await context.EvaluationPeriods.FindAsync(id);

            if (existing.IsNull()) throw new NotFoundException();

            var existingUnmodified = _mapper.Map<DTOModels.EvaluationPeriod>(existing);
            existing.LastModifiedById = await _identityService.GetMyUserID();
            existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
            existing.IsFrozen = false;
            context.EvaluationPeriods.Update(existing);
            await context.SaveChangesAsync();

            await _auditControlChangeRepository.LogEntityChange<DTOModels.EvaluationPeriod>(AuditChangeTypeEnum.UnFreeze, existing, existingUnmodified);
        }

        /// <summary>
        /// Guard for other operations: completes quietly when the period exists and is not frozen,
        /// and throws NotFoundException or UpdateConflictException otherwise. A soft-deleted period
        /// passes as long as it is not frozen.
        /// </summary>
        public async Task ValidateIsNotFrozen(Guid id)
        {
            try
            {
                await using var context = new ApplicationContext(_connectionStringService);

                var existing = await context.EvaluationPeriods.FindAsync(id);

                if (existing.IsNull()) throw new NotFoundException();

                if (existing.IsFrozen) throw new UpdateConflictException(_sharedLocalizer[TEXT_EVALUATION_PERIOD_FROZEN]);
            }
            catch (Exception exception)
            {
                // Writes the messages of the exception and all its inner exceptions first, then
                // the full exception, and rethrows the original.
                Trace.WriteLine(exception.GetAllInnerExceptionMessagesToString());
                Trace.WriteLine(exception);
                throw;
            }
        }

        /// <summary>
        /// Returns list items for non-deleted periods, optionally leaving out frozen ones, ordered
        /// by start date. No display names are filled in here.
        /// </summary>
        public async Task<IEnumerable<EvaluationPeriodListItem>> GetAllEvaluationPeriodList(bool isDescending = true, bool includeFrozen = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            // Soft-deleted periods are left out; the newest period is the one that starts last.
            var existing = context.EvaluationPeriods.Where(x => !x.IsDeleted && (includeFrozen || !x.IsFrozen));
            existing = isDescending ? existing.OrderByDescending(x => x.StartDate) : existing.OrderBy(x => x.StartDate);

            // The query runs at ToListAsync; AutoMapper then maps the rows to list items.
            return _mapper.Map<IEnumerable<EvaluationPeriodListItem>>(await existing.ToListAsync());
        }

        /// <summary>
        /// Returns one page of non-deleted periods filtered by description text and sorted,
        /// together with the full filtered list and its count.
        /// </summary>
        public async Task<ReadAllEvaluationPeriods> GetAllEvaluationPeriods(int page = 0, int pageSize = 20, string searchParameters = null, EvaluationPeriodOrderBy evaluationPeriodOrderBy = EvaluationPeriodOrderBy.Description, bool isDescending = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Loaded once and reused for every period's display names below.
            var existingAppPermissions = context.ApplicationPermissions.ToList();

            // The search text matches any part of the description.
            var existing = context.EvaluationPeriods.Where(x => !x.IsDeleted);
            if (!string.IsNullOrWhiteSpace(searchParameters))
                existing = existing.Where(x => x.Description.Contains(searchParameters));

            // Any order value other than StartDate or EndDate, including the default, sorts by
            // Description.
            existing = evaluationPeriodOrderBy switch
            {
                EvaluationPeriodOrderBy.StartDate => isDescending ? existing.OrderByDescending(x => x.StartDate) : existing.OrderBy(x => x.StartDate),
                EvaluationPeriodOrderBy.EndDate => isDescending ? existing.OrderByDescending(x => x.EndDate) : existing.OrderBy(x => x.EndDate),
                _ => isDescending ? existing.OrderByDescending(x => x.Description) : existing.OrderBy(x => x.Description)
            };

            // Every matching row is loaded and mapped, and paging is done in memory, so
            // TotalPeriods counts all matches rather than the page. A page past the end gives an
            // empty EvaluationPeriods list, and a pageSize of zero gives an empty page.
            var allEvaluationPeriods = _mapper.Map<List<EvaluationPeriod>>(await existing.ToListAsync());
            allEvaluationPeriods.ForEach(evaluationPeriod => SetUserBaseMetaData(evaluationPeriod, existingAppPermissions));

            // Page is zero-based: page 2 of 20 per page holds the 41st to 60th periods.
            return new ReadAllEvaluationPeriods
            {
                EvaluationPeriods = allEvaluationPeriods.Skip(page * pageSize).Take(pageSize).ToList(),
                AllEvaluationPeriods = allEvaluationPeriods,
                Page = page,
                TotalPeriods = allEvaluationPeriods.Count
            };
        }

        /// <summary>
        /// Loads one period by ID, including soft-deleted ones, and fills in the creator and
        /// modifier display names.
        /// </summary>
        public async Task<EvaluationPeriod> GetEvaluationPeriod(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var existing = await context.EvaluationPeriods.FindAsync(id);

            if (existing.IsNull()) throw new NotFoundException();

            var returnObj = _mapper.Map<EvaluationPeriod>(existing);
            SetUserBaseMetaData(returnObj, context.ApplicationPermissions.ToList());

            return returnObj;
        }

        /// <summary>
        /// Overwrites only the description, dates and Evaluated flag of an existing period, stamps
        /// the modifier, and commits inside a transaction before writing the audit entry.
        /// </summary>
        public async Task UpdateEvaluationPeriod(EvaluationPeriod evaluationPeriod)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();

            var existing = await context.EvaluationPeriods.FindAsync(evaluationPeriod.ID);

            // Throwing here disposes the transaction uncommitted; nothing has been changed yet.
            if (existing.IsNull()) throw new NotFoundException();

            var existingUnmodified = _mapper.Map<DTOModels.EvaluationPeriod>(existing);
            existing.Description = evaluationPeriod.Description;
            existing.StartDate = evaluationPeriod.StartDate;
            // As in CreateEvaluationPeriod, the end date is kept at the last second of its day; an
            // end date that is already stored that way stays the same.
            existing.EndDate = evaluationPeriod.EndDate.Date.AddDays(1).AddSeconds(-1);
            // Nothing else sets Evaluated, which roll forward requires. Freezing and rolling
            // forward keep their own methods, so those flags are not taken from the update.
            existing.Evaluated = evaluationPeriod.Evaluated;
            existing.LastModifiedById = await _identityService.GetMyUserID();
            existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
            // Update marks the whole entity as modified, so every column of the row is written,
            // not only the fields changed above.
            context.EvaluationPeriods.Update(existing);

            await context.SaveChangesAsync();
            await transaction.CommitAsync();

            // The audit entry is written only after the commit, so a failed save leaves no entry.
            await _auditControlChangeRepository.LogEntityChange<DTOModels.EvaluationPeriod>(AuditChangeTypeEnum.Update, existing, existingUnmodified);
        }

        /// <summary>
        /// Soft delete flags the row; hard delete removes the period and every item tied to it.
        /// Either way a deletion notification is sent and an audit entry is written after the
        /// commit.
        /// </summary>
        public async Task DeleteEvaluationPeriod(Guid id, bool softDelete = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();

            var existing = await context.EvaluationPeriods.FindAsync(id);

            if (existing.IsNull()) throw new NotFoundException();

            // Taken before either branch so the notification and audit still have the period's
            // data after a hard delete has removed the row.
            var existingUnmodified = _mapper.Map<DTOModels.EvaluationPeriod>(existing);

            // A soft delete only flags the period, so RestoreEvaluationPeriod can undo it.
            if (softDelete)
            {
                existing.LastModifiedById = await _identityService.GetMyUserID();
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                existing.IsDeleted = true;
                context.EvaluationPeriods.Update(existing);
                await context.SaveChangesAsync();
            }
            else
            {
                // The batch runs on its own connection: it removes every item of the period and
                // the period row, and refuses the current period.
                await HardDeleteAllEvaluationPeriodRelatedData(id);
                // Cleared so the audit entry records no current state for a row that no longer
                // exists.
                existing = null;
            }
            // When the hard delete throws, for example for the current period, this line is never
            // reached and no notification or audit entry is produced.
            await transaction.CommitAsync();

            // Gets the copy of the old row, since existing is null after a hard delete.
            await _notificationRepository.CreateNotification(new NewNotification()
            {
                Name = NotificationTriggerConditionEnum.EvaluationPeriod_Deleted.EnumToString().Replace('_', ' ').ToSentence(),
                NotificationType = NotificationTypeEnum.EvaluationPeriod,
                NotificationTriggerCondition = NotificationTriggerConditionEnum.EvaluationPeriod_Deleted
            }, existingUnmodified);

            // The audit change type follows the softDelete flag: SoftDelete or Delete.
            await _auditControlChangeRepository.LogEntityChange<DTOModels.EvaluationPeriod>(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        /// <summary>
        /// Clears the deleted flag on any existing row, whether or not it was deleted; saved and
        /// audited, with no notification.
        /// </summary>
        public async Task RestoreEvaluationPeriod(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var existing = await context.EvaluationPeriods.FindAsync(id);

            if (existing.IsNull()) throw new NotFoundException();

            var existingUnmodified = _mapper.Map<DTOModels.EvaluationPeriod>(existing);
            existing.LastModifiedById = await _identityService.GetMyUserID();
            existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
            existing.IsDeleted = false;
            context.EvaluationPeriods.Update(existing);
            await context.SaveChangesAsync();

            await _auditControlChangeRepository.LogEntityChange<DTOModels.EvaluationPeriod>(AuditChangeTypeEnum.Restore, existing, existingUnmodified);
        }

        /// <summary>
        /// Returns true when no other non-deleted period overlaps the given range. Because stored
        /// end dates sit at 23:59:59, a range starting at midnight on the next day does not clash,
        /// while one starting on the end day does.
        /// </summary>
        public bool IsEvaluationPeriodDateRangeAvailable(DateTime startDate, DateTime endDate, Guid? id = null)
        {
            // Synchronous, unlike the other methods, so it uses a plain using rather than await
            // using.
            using var context = new ApplicationContext(_connectionStringService);

            // Two ranges clash when each starts before the other ends. Soft-deleted periods and
            // the period with the given id are not counted.
            return !context.EvaluationPeriods.Any(x => !x.IsDeleted && x.Id != id && x.StartDate <= endDate && x.EndDate >= startDate);
        }

        public async Task<Guid> GetCurrentEvaluationPeriodId()
        {
            await using var context = new ApplicationContext(_connectionStringService);

            // The current period is the one whose range holds the present moment; with none,
            // Guid.Empty is returned, which the callers read as "no current period".
            var now = DateTime.Now;
            // Compares with the server's local time, not UTC. The rows are not ordered, so if two
            // non-deleted ranges both held the present moment, either could be returned.
            var current = await context.EvaluationPeriods.FirstOrDefaultAsync(x => !x.IsDeleted && x.StartDate <= now && x.EndDate >= now);

            return current.IsNull() ? Guid.Empty : current.Id;
        }

        /// <summary>
        /// Returns true as soon as one table holds a non-deleted item of the period; the ||
        /// operators short-circuit, so the queries run one at a time in this order and stop at the
        /// first hit.
        /// </summary>
        public async Task<bool> HasRelatedItems(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            // Any item of the period that is not soft-deleted counts.
            return await context.Components.AnyAsync(x => x.EvaluationPeriodId == id && !x.IsDeleted)
                || await context.Evaluations.AnyAsync(x => x.EvaluationPeriodId == id && !x.IsDeleted)
                || await context.Findings.AnyAsync(x => x.EvaluationPeriodId == id && !x.IsDeleted)
                || await context.Objectives.AnyAsync(x => x.EvaluationPeriodId == id && !x.IsDeleted)
                || await context.Processes.AnyAsync(x => x.EvaluationPeriodId == id && !x.IsDeleted)
                || await context.Requirements.AnyAsync(x => x.EvaluationPeriodId == id && !x.IsDeleted)
                || await context.Responses.AnyAsync(x => x.EvaluationPeriodId == id && !x.IsDeleted)
                || await context.Risks.AnyAsync(x => x.EvaluationPeriodId == id && !x.IsDeleted)
                || await context.Tests.AnyAsync(x => x.EvaluationPeriodId == id && !x.IsDeleted);
        }
    }
}
