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
    /// Findings with their owners and reviewers. A finding is the source of a 'Related' relationship to each
    /// component, objective, risk, response and test it concerns (Finding → item).
    /// </summary>
    public class FindingRepository : IFindingRepository
    {
        /// <summary>
        /// Used to open a new ApplicationContext or SqlConnection in every public method, so no
        /// context is shared between calls.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IValidationService _validationService;
        /// <summary>
        /// Only read for the "IdentifierPrefix:Finding" format string in
        /// GetNextAvailableIdentifier.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        private readonly IBaseRepository _baseRepository;
        private readonly INotificationRepository _notificationRepository;

        public FindingRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService, IValidationService validationService, IConfiguration config,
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
        /// Resolves the created-by and last-modified-by ids against the preloaded permissions. An
        /// id with no permission row shows as "Unknown".
        /// </summary>
        private void SetUserBaseMetaData(BaseMetadata returnObj, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            returnObj.CreatedByDisplayName = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.CreatedById)?.DisplayName ?? "Unknown";
            returnObj.LastModifiedByDisplayName = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.LastModifiedById)?.DisplayName ?? "Unknown";
        }

        /// <summary>
        /// Maps the stored row and then runs separate queries on the same context for owners,
        /// reviewers, relationships and each related item type. Building a list of findings
        /// therefore costs several queries per finding. The owner join drops any owner without a
        /// permission row, and every owner is marked non-primary.
        /// </summary>
        private Finding ToDomain(ApplicationContext context, DTOModels.Finding dto, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            var returnObj = _mapper.Map<Finding>(dto);
            returnObj.Owners = context.FindingOwners.Where(x => x.FindingId == dto.Id)
                .Join(context.ApplicationPermissions, owner => owner.UserId, applicationPermission => applicationPermission.UserId, (owner, applicationPermission) => new Owner { DisplayName = applicationPermission.DisplayName, Email = applicationPermission.Email, UserID = applicationPermission.UserId, IsPrimary = false })
                .OrderBy(x => x.DisplayName).ToList();
            // Soft-deleted reviewers are left out here, though SaveReviewers keeps their rows so
            // they can be reactivated.
            returnObj.Reviewers = _mapper.Map<List<FindingReviewer>>(context.FindingReviewers.Where(x => x.FindingId == dto.Id && !x.IsDeleted).OrderBy(x => x.DisplayName).ToList());

            // Only Related links where this finding is the source are read; links that point at
            // the finding are not shown.
            var links = context.ItemRelationships.Where(x => x.SourceId == dto.Id && x.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString()).ToList();
            // Filters the already loaded links in memory, so the five lists below share the single
            // relationship query above.
            List<Guid> Ids(ItemTypeEnum type) => links.Where(x => x.TargetType == type.EnumToString()).Select(x => x.TargetId).ToList();
            var componentIds = Ids(ItemTypeEnum.Component);
            var objectiveIds = Ids(ItemTypeEnum.Objective);
            var riskIds = Ids(ItemTypeEnum.Risk);
            var responseIds = Ids(ItemTypeEnum.Response);
            var testIds = Ids(ItemTypeEnum.Test);
            // Targets that are soft deleted or no longer exist drop out of the lists while their
            // relationship rows remain. Components use their numeric Number as identifier; the
            // other types use their Identifier string.
            returnObj.RelatedComponents = context.Components.Where(x => componentIds.Contains(x.Id) && !x.IsDeleted).Select(x => new RelatedFindingItem { ItemID = x.Id, Name = x.Name, Identifier = x.Number.ToString() }).ToList();
            returnObj.RelatedObjectives = context.Objectives.Where(x => objectiveIds.Contains(x.Id) && !x.IsDeleted).Select(x => new RelatedFindingItem { ItemID = x.Id, Name = x.Name, Identifier = x.Identifier }).ToList();
            returnObj.RelatedRisks = context.Risks.Where(x => riskIds.Contains(x.Id) && !x.IsDeleted).Select(x => new RelatedFindingItem { ItemID = x.Id, Name = x.Name, Identifier = x.Identifier }).ToList();
            returnObj.RelatedResponses = context.Responses.Where(x => responseIds.Contains(x.Id) && !x.IsDeleted).Select(x => new RelatedFindingItem { ItemID = x.Id, Name = x.Name, Identifier = x.Identifier }).ToList();
            returnObj.RelatedTests = context.Tests.Where(x => testIds.Contains(x.Id) && !x.IsDeleted).Select(x => new RelatedFindingItem { ItemID = x.Id, Name = x.Name, Identifier = x.Identifier }).ToList();
            // RelatedTest and TestID mirror only the first related test. With tests A and B
            // linked, TestID is whichever the query returned first, since no ordering is applied.
            returnObj.RelatedTest = returnObj.RelatedTests.FirstOrDefault();
            returnObj.TestID = returnObj.RelatedTest?.ItemID;

            SetUserBaseMetaData(returnObj, existingAppPermissions);
            return returnObj;
        }

        /// <summary>
        /// Replaces the finding's owners with the given users; null leaves them as they are.
        /// </summary>
        private async Task SaveOwners(ApplicationContext context, Guid findingId, IEnumerable<Guid> userIds)
        {
            // A null list means no change; an empty list removes every owner.
            if (userIds.IsNull()) return;
            // The removal is saved at once. The additions below are only tracked and reach the
            // database in the caller's SaveChangesAsync, inside the caller's transaction.
            context.FindingOwners.RemoveRange(context.FindingOwners.Where(x => x.FindingId == findingId));
            await context.SaveChangesAsync();

            // Distinct collapses repeated ids, so [A, A, B] adds two owner rows.
            foreach (var userId in userIds.Distinct())
                context.FindingOwners.Add(new DTOModels.FindingOwner { FindingId = findingId, UserId = userId });
        }

        /// <summary>
        /// Reviewers missing from the list are soft deleted, listed ones are (re)activated with their approval, new
        /// ones are added; null leaves them as they are.
        /// </summary>
        private void SaveReviewers(ApplicationContext context, DTOModels.Finding finding, IEnumerable<NewFindingReviewer> reviewers, Guid myUserID, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            // A null list means no change; an empty list soft deletes every reviewer.
            if (reviewers.IsNull()) return;
            // One UTC timestamp is used for every row touched in this call.
            var now = DateTime.Now.ToUniversalTime();
            // Soft-deleted rows are included so that a returning reviewer reactivates its old row
            // rather than getting a second one.
            var existing = context.FindingReviewers.Where(x => x.FindingId == finding.Id).ToList();
            foreach (var reviewer in existing)
            {
                // If the same user is listed twice, the first entry decides.
                var updated = reviewers.FirstOrDefault(x => x.UserId == reviewer.UserId);
                // Skips the row when its deleted flag already matches its absence from the list
                // and its approval is unchanged, so an untouched reviewer keeps its LastModified
                // values. A reviewer missing from the list keeps its Approved value when soft
                // deleted.
                if (reviewer.IsDeleted == updated.IsNull() && reviewer.Approved == (updated?.Approved ?? reviewer.Approved)) continue;
                reviewer.IsDeleted = updated.IsNull();
                reviewer.Approved = updated?.Approved ?? reviewer.Approved;
                reviewer.LastModifiedById = myUserID;
                reviewer.LastModifiedDate = now;
            }

            // Adds only users with no row at all, deleted or not, taking the first entry per user.
            // DisplayName is copied at creation and is null for a user without a permission row.
            foreach (var reviewer in reviewers.Where(x => !existing.Any(y => y.UserId == x.UserId)).GroupBy(x => x.UserId).Select(x => x.First()))
                context.FindingReviewers.Add(new DTOModels.FindingReviewer
                {
                    Id = Guid.NewGuid(),
                    FindingId = finding.Id,
                    EvaluationPeriodId = finding.EvaluationPeriodId,
                    UserId = reviewer.UserId,
                    DisplayName = existingAppPermissions.FirstOrDefault(x => x.UserId == reviewer.UserId)?.DisplayName,
                    Approved = reviewer.Approved,
                    CreatedById = myUserID,
                    CreatedDate = now,
                    LastModifiedById = myUserID,
                    LastModifiedDate = now
                });
        }

        /// <summary>
        /// Makes the finding's relationships to items of the given type match targetIds; null leaves them as they are.
        /// </summary>
        private void SaveLinks(ApplicationContext context, Guid findingId, ItemTypeEnum targetType, IEnumerable<Guid> targetIds)
        {
            // A null list means no change; an empty list removes every link of this type.
            if (targetIds.IsNull()) return;
            var target = targetType.EnumToString();
            var related = ItemRelationshipTypeEnum.Related.EnumToString();
            // Only this type's Related links with the finding as source are touched. Other types,
            // and links where the finding is the target, stay.
            var existing = context.ItemRelationships.Where(x => x.SourceId == findingId && x.TargetType == target && x.RelationshipType == related).ToList();

            // Links to targets still listed are kept as they are, so their row ids survive.
            // Example: existing {X, Y} and targetIds [Y, Z, Z] remove X, keep Y and add one link
            // to Z.
            context.ItemRelationships.RemoveRange(existing.Where(x => !targetIds.Contains(x.TargetId)));
            foreach (var targetId in targetIds.Distinct().Where(targetId => !existing.Any(x => x.TargetId == targetId)))
                context.ItemRelationships.Add(new DTOModels.ItemRelationship { Id = Guid.NewGuid(), SourceId = findingId, SourceType = ItemTypeEnum.Finding.EnumToString(), TargetId = targetId, TargetType = target, RelationshipType = related });
        }

        /// <summary>
        /// The related tests plus TestID; null when both are missing.
        /// </summary>
        private static List<Guid> WithTest(IEnumerable<Guid> testIds, Guid? testId)
        {
            // Examples: testIds [A] with testId B gives [A, B]; null with B gives [B]; both
            // missing gives null, so SaveLinks leaves test links alone. [A] with A gives [A, A],
            // which SaveLinks collapses. An empty testIds and no TestID gives an empty list, which
            // removes all test links.
            if (testIds.IsNull() && !testId.HasValue) return null;
            return (testIds ?? new List<Guid>()).Concat(testId.HasValue ? new[] { testId.Value } : new Guid[0]).ToList();
        }

        /// <summary>
        /// Writes the finding and its children on the caller's context and saves them, but leaves
        /// the commit to the caller. This lets CreateFinding and BatchCreateFindings share one
        /// transaction.
        /// </summary>
        private async Task<DTOModels.Finding> AddFinding(ApplicationContext context, NewFinding newFinding, Guid myUserID, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            DTOModels.Finding newDTO = _mapper.Map<DTOModels.Finding>(newFinding);
            newDTO.Id = Guid.NewGuid();
            newDTO.CreatedById = myUserID;
            newDTO.LastModifiedById = myUserID;
            newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
            // CreatedDate and LastModifiedDate are set to the same UTC instant.
            newDTO.CreatedDate = newDTO.LastModifiedDate;

            await context.Findings.AddAsync(newDTO);
            await SaveOwners(context, newDTO.Id, newFinding.Owners?.Select(x => x.UserID));
            SaveReviewers(context, newDTO, newFinding.Reviewers, myUserID, existingAppPermissions);
            SaveLinks(context, newDTO.Id, ItemTypeEnum.Component, newFinding.RelatedComponents?.Select(x => x.ItemID));
            SaveLinks(context, newDTO.Id, ItemTypeEnum.Objective, newFinding.RelatedObjectives?.Select(x => x.ItemID));
            SaveLinks(context, newDTO.Id, ItemTypeEnum.Risk, newFinding.RelatedRisks?.Select(x => x.ItemID));
            SaveLinks(context, newDTO.Id, ItemTypeEnum.Response, newFinding.RelatedResponses?.Select(x => x.ItemID));
            // Test links come from both RelatedTests and the single TestID, merged by WithTest.
            SaveLinks(context, newDTO.Id, ItemTypeEnum.Test, WithTest(newFinding.RelatedTests?.Select(x => x.ItemID), newFinding.TestID));
            await context.SaveChangesAsync();
            return newDTO;
        }

        private async Task Notify(IEnumerable<Guid> userIDs, Finding finding, NotificationTriggerConditionEnum trigger, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            // An empty list would notify every user, so only known users are passed and only when there are any.
            var usersToNotify = userIDs.Distinct().Where(userID => existingAppPermissions.Any(x => x.UserId == userID)).ToList();
            if (usersToNotify.Count > 0)
                await _notificationRepository.CreateUserNotification(usersToNotify, finding, NotificationTypeEnum.Finding, trigger, null);
        }

        /// <summary>
        /// Owners get Finding_Created and active reviewers get Finding_ReviewerAdded. A user who is
        /// both receives both notifications.
        /// </summary>
        private async Task NotifyCreated(Finding finding, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            await Notify(finding.Owners.Select(x => x.UserID), finding, NotificationTriggerConditionEnum.Finding_Created, existingAppPermissions);
            await Notify(finding.Reviewers.Select(x => x.UserID), finding, NotificationTriggerConditionEnum.Finding_ReviewerAdded, existingAppPermissions);
        }

        /// <summary>
        /// The queries return one row per item and owner pair. Grouping by ID keeps the first row's
        /// item fields, and all rows of that item become its owners.
        /// </summary>
        private IEnumerable<Domain.AdminContentSearch.RelatedItemRow> ResolveDomainResult(IEnumerable<DTOModels.RelatedItemRow> dtoResult, Guid? primaryOwnerID, Guid? ownerID)
        {
            var domainResult = dtoResult.GroupBy(x => x.ID).Select(x => _mapper.Map<Domain.AdminContentSearch.RelatedItemRow>(x.First())).ToList();
            // Owners is assigned a deferred OrderBy over dtoResult and is evaluated each time it
            // is enumerated.
            foreach (var item in domainResult)
                item.Owners = dtoResult.Where(x => x.ID == item.ID)
                                       .Select(o => new Owner { UserID = o.OwnerID, IsPrimary = o.IsPrimary, DisplayName = o.DisplayName, Email = o.Email })
                                       .OrderBy(x => x.DisplayName);

            // A null filter passes every item, since each item has at least the row it came from.
            // With primaryOwnerID U, an item passes only if U is a primary owner there. Finding
            // and test rows always carry IsPrimary 0, so they never pass that filter. With ownerID
            // U, U must be a non-primary owner. Results are sorted by TypeLabel and then Name.
            return domainResult.Where(f => f.Owners.Any(o => primaryOwnerID == null || o.UserID == primaryOwnerID && o.IsPrimary) &&
                                           f.Owners.Any(o => ownerID == null || o.UserID == ownerID && !o.IsPrimary))
                               .OrderBy(x => x.TypeLabel).ThenBy(x => x.Name).ToList();
        }

        /// <summary>
        /// userIds stays an IQueryable, so the whole lookup runs as one SQL query. A user owning
        /// three findings is listed once per permission row, not once per finding.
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

        public async Task<Finding> CreateFinding(NewFinding newFinding)
        {
            // The context and transaction are disposed at the end of the method, after the
            // notifications and audit call below.
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var myUserID = await _identityService.GetMyUserID();
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            DTOModels.Finding newDTO;
            try
            {
                // AddFinding has already saved; only the commit is left here.
                newDTO = await AddFinding(context, newFinding, myUserID, existingAppPermissions);
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                // The error is traced, the transaction rolled back and the exception rethrown
                // unchanged, so nothing of the finding remains.
                Trace.WriteLine(ex);
                await transaction.RollbackAsync();
                throw;
            }

            var returnObj = ToDomain(context, newDTO, existingAppPermissions);
            await NotifyCreated(returnObj, existingAppPermissions);
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj);
            return returnObj;
        }

        /// <summary>
        /// Like the other batch creates, a finding whose name already exists in the period is returned as stored.
        /// The rollover cross-reference is not needed here: the new findings already point at the rolled-over items.
        /// </summary>
        public async Task<IEnumerable<Finding>> BatchCreateFindings(IEnumerable<NewFinding> newFindings, IEnumerable<RolloverItemXref> rolloverItemsXref)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var myUserID = await _identityService.GetMyUserID();
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            // Every new finding is matched against the period of the first one. An empty
            // newFindings makes First() throw InvalidOperationException before any write.
            var existingFindings = await context.Findings.Where(finding => finding.EvaluationPeriodId == newFindings.First().EvaluationPeriodID && !finding.IsDeleted).ToListAsync();
            var dtos = new List<DTOModels.Finding>();
            try
            {
                // The name match is exact and case-sensitive, and only against findings that
                // existed before this call. Two new findings with the same name in one batch are
                // therefore both created.
                foreach (var newFinding in newFindings)
                    dtos.Add(existingFindings.FirstOrDefault(finding => finding.Name.Equals(newFinding.Name)) ?? await AddFinding(context, newFinding, myUserID, existingAppPermissions));
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                await transaction.RollbackAsync();
                throw;
            }

            var findings = dtos.Select(dto => ToDomain(context, dto, existingAppPermissions)).ToList();
            // Only newly created findings trigger notifications, but the audit log below covers
            // every returned finding, including existing ones.
            foreach (var finding in findings.Where(finding => !existingFindings.Any(existing => existing.Id == finding.ID)))
                await NotifyCreated(finding, existingAppPermissions);

            await _auditControlChangeRepository.BatchLogEntityChanges(AuditChangeTypeEnum.Create, findings);
            return findings;
        }

        public async Task DeleteFinding(Guid id, bool softDelete = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            // No IsDeleted filter is applied, so an already soft-deleted finding can be deleted
            // again or removed for good.
            var existing = await context.Findings.FirstOrDefaultAsync(finding => finding.Id == id);
            if (existing.IsNull()) throw new NotFoundException();

            // An unmodified copy is made before any change so the audit log can record the old
            // state.
            var existingUnmodified = _mapper.Map<DTOModels.Finding>(existing);
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            // Taken before deleting so the notification can still reach the owners and reviewers
            // afterwards.
            var deletedFinding = ToDomain(context, existing, existingAppPermissions);

            if (softDelete)
            {
                existing.LastModifiedById = await _identityService.GetMyUserID();
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                existing.IsDeleted = true;
            }
            else
            {
                context.FindingOwners.RemoveRange(context.FindingOwners.Where(x => x.FindingId == id));
                context.FindingReviewers.RemoveRange(context.FindingReviewers.Where(x => x.FindingId == id));
                // Relationships are removed in both directions, including links where other items
                // point at the finding.
                context.ItemRelationships.RemoveRange(context.ItemRelationships.Where(x => x.SourceId == id || x.TargetId == id));
                context.Findings.Remove(existing);
                // For a hard delete, the audit log receives null as the new state.
                existing = null;
            }

            await context.SaveChangesAsync();
            await transaction.CommitAsync();

            // Owners and active reviewers get Item_Deleted; Notify removes duplicates and users
            // without a permission row.
            await Notify(deletedFinding.Owners.Select(x => x.UserID).Concat(deletedFinding.Reviewers.Select(x => x.UserID)), deletedFinding, NotificationTriggerConditionEnum.Item_Deleted, existingAppPermissions);
            await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        public async Task RestoreFinding(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // FindAsync looks the row up by key; a finding that is not soft deleted is still found
            // and saved unchanged.
            var existing = await context.Findings.FindAsync(id);
            if (existing == null) throw new NotFoundException();

            var existingUnmodified = _mapper.Map<DTOModels.Finding>(existing);
            // Only IsDeleted is cleared; the LastModified fields are left as they were.
            existing.IsDeleted = false;

            context.Findings.Update(existing);
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Restore, existing, existingUnmodified);
            await context.SaveChangesAsync();
        }

        public async Task<Finding> GetFinding(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Soft-deleted findings are returned too, since IsDeleted is not checked.
            var existing = await context.Findings.FirstOrDefaultAsync(finding => finding.Id == id);
            if (existing.IsNull()) throw new NotFoundException();

            return ToDomain(context, existing, context.ApplicationPermissions.ToList());
        }

        /// <summary>
        /// Trimmed findings carry only their own fields (no owners, reviewers, relationships or display names).
        /// </summary>
        public async Task<IEnumerable<Finding>> GetAllFindings(Guid evaluationPeriodID, bool isTrimmed = false)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Ordered by the Identifier string, so the order is textual, not numeric.
            var existing = await context.Findings.Where(finding => finding.EvaluationPeriodId == evaluationPeriodID && !finding.IsDeleted).OrderBy(finding => finding.Identifier).ToListAsync();
            if (isTrimmed) return _mapper.Map<List<Finding>>(existing);

            var existingAppPermissions = context.ApplicationPermissions.ToList();
            return existing.Select(finding => ToDomain(context, finding, existingAppPermissions)).ToList();
        }

        public async Task<List<Owner>> GetAllFindingOwners(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // findingIds is not executed here; it is composed into GetOwners' query, so the method
            // runs a single SQL statement.
            var findingIds = context.Findings.Where(finding => finding.EvaluationPeriodId == evaluationPeriodID && !finding.IsDeleted).Select(finding => finding.Id);
            return GetOwners(context, context.FindingOwners.Where(x => findingIds.Contains(x.FindingId)).Select(x => x.UserId));
        }

        public async Task<List<Owner>> GetAllFindingOwnersAndReviewers(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            var findingIds = context.Findings.Where(finding => finding.EvaluationPeriodId == evaluationPeriodID && !finding.IsDeleted).Select(finding => finding.Id);
            var ownerIds = context.FindingOwners.Where(x => findingIds.Contains(x.FindingId)).Select(x => x.UserId);
            // Soft-deleted reviewers are excluded. A user who is both owner and reviewer appears
            // only once, because GetOwners filters the permission rows by Contains.
            var reviewerIds = context.FindingReviewers.Where(x => findingIds.Contains(x.FindingId) && !x.IsDeleted).Select(x => x.UserId);
            return GetOwners(context, ownerIds.Concat(reviewerIds));
        }

        /// <summary>
        /// The findings related to the component.
        /// </summary>
        public async Task<IEnumerable<Finding>> GetAllComponentFindings(Guid ComponentID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Matches links by TargetId only, without checking TargetType, with a finding as
            // source and type Related.
            var findingIds = context.ItemRelationships.Where(x => x.TargetId == ComponentID && x.SourceType == ItemTypeEnum.Finding.EnumToString() && x.RelationshipType == ItemRelationshipTypeEnum.Related.EnumToString()).Select(x => x.SourceId);
            var existing = await context.Findings.Where(finding => findingIds.Contains(finding.Id) && !finding.IsDeleted).OrderBy(finding => finding.Identifier).ToListAsync();

            var existingAppPermissions = context.ApplicationPermissions.ToList();
            return existing.Select(finding => ToDomain(context, finding, existingAppPermissions)).ToList();
        }

        /// <summary>
        /// Owners, reviewers and each list of related items are replaced when given and kept when null.
        /// </summary>
        public async Task UpdateFinding(UpdateFinding updateFinding)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var existing = await context.Findings.FirstOrDefaultAsync(finding => finding.Id == updateFinding.ID);
            // No IsDeleted filter is applied, so soft-deleted findings can be updated.
            if (existing.IsNull()) throw new NotFoundException();

            var myUserID = await _identityService.GetMyUserID();
            var existingUnmodified = _mapper.Map<DTOModels.Finding>(existing);
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            // This domain snapshot of the old state is used for validation and later to tell which
            // reviewers and evaluation changed.
            var returnOld = ToDomain(context, existing, existingAppPermissions);
            // Runs before any change. If it throws, the transaction is disposed without a commit
            // and nothing is written.
            _validationService.ValidateBaseMetadata(updateFinding, returnOld);

            try
            {
                // Copies the update onto the tracked row, then restores the created fields and
                // stamps the modifier and UTC time.
                _mapper.Map(updateFinding, existing);
                existing.CreatedById = existingUnmodified.CreatedById;
                existing.CreatedDate = existingUnmodified.CreatedDate;
                existing.LastModifiedById = myUserID;
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();

                await SaveOwners(context, existing.Id, updateFinding.Owners?.Select(x => x.UserID));
                // Update reviewers are converted to NewFindingReviewer so the same SaveReviewers
                // handles both create and update.
                SaveReviewers(context, existing, updateFinding.Reviewers?.Select(x => new NewFindingReviewer { UserId = x.UserId, Approved = x.Approved }), myUserID, existingAppPermissions);
                SaveLinks(context, existing.Id, ItemTypeEnum.Component, updateFinding.RelatedComponents?.Select(x => x.ItemID));
                SaveLinks(context, existing.Id, ItemTypeEnum.Objective, updateFinding.RelatedObjectives?.Select(x => x.ItemID));
                SaveLinks(context, existing.Id, ItemTypeEnum.Risk, updateFinding.RelatedRisks?.Select(x => x.ItemID));
                SaveLinks(context, existing.Id, ItemTypeEnum.Response, updateFinding.RelatedResponses?.Select(x => x.ItemID));
                SaveLinks(context, existing.Id, ItemTypeEnum.Test, WithTest(updateFinding.RelatedTests?.Select(x => x.ItemID), updateFinding.TestID));
                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                await transaction.RollbackAsync();
                throw;
            }

            // Rebuilt after the commit from the same context, so the lists reflect the saved
            // children.
            var returnObj = ToDomain(context, existing, existingAppPermissions);
            // Only users newly among the active reviewers are told. Example: old [A, B] and new
            // [B, C] notify C. A reactivated reviewer counts as new, since returnOld held only
            // active ones.
            await Notify(returnObj.Reviewers.Select(x => x.UserID).Except(returnOld.Reviewers.Select(x => x.UserID)), returnObj, NotificationTriggerConditionEnum.Finding_ReviewerAdded, existingAppPermissions);
            // Owners are told only on the change from Finding to Deficiency; an update of a
            // finding that is already a Deficiency sends nothing.
            if (returnOld.Evaluation == FindingEvaluationEnum.Finding && returnObj.Evaluation == FindingEvaluationEnum.Deficiency)
                await Notify(returnObj.Owners.Select(x => x.UserID), returnObj, NotificationTriggerConditionEnum.Finding_ElevatedToDeficiency, existingAppPermissions);

            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Update, existing, existingUnmodified);
        }

        public async Task<IEnumerable<Domain.AdminContentSearch.ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString)
        {
            // A plain Dapper query on its own connection, outside EF Core.
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            // A null searchString matches every finding in the period; otherwise the name must
            // contain it. The value is bound as a parameter, but % and _ inside it still act as
            // LIKE wildcards.
            var parameters = new { name = searchString, EvaluationPeriodID = evaluationPeriodID };
            return await connection.QueryAsync<Domain.AdminContentSearch.ListItem>(@"
                   select f.ID as ItemID, f.Name
                   from Finding f
                   where (@name IS NULL OR f.Name like '%' + @name + '%')
                        and f.EvaluationPeriodID = @EvaluationPeriodID
                        and f.IsDeleted = 0
                   order by f.Name asc
                ", parameters, commandType: CommandType.Text);
        }

        /// <summary>
        /// The finding and the tests, responses, risks and objectives it is related to, each with its owners (for a
        /// test: its reviewers).
        /// </summary>
        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID)
        {
            // Each part of the UNION inner-joins ApplicationPermission after its left join, so an
            // item without any owner or reviewer that has a permission row yields no rows. Items
            // of other types linked to the finding do not appear in these results. UNION also
            // removes identical rows.
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            var dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(@"
                select f.ID, 'Finding' as TypeLabel, 'Finding' as Type, f.Name, f.Description, fo.UserID as OwnerID, 0 as IsPrimary, ap.DisplayName, ap.Email, f.LastModifiedDate as LastActivityDateTime
                from Finding f
                    left join FindingOwner fo on f.ID = fo.FindingID
                    join ApplicationPermission ap on fo.UserID = ap.UserId
                where f.ID = @itemID
                    and f.IsDeleted = 0

                union

                select t.ID, 'Test' as TypeLabel, 'Test' as Type, t.Name, t.Description, tr.UserID as OwnerID, 0 as IsPrimary, ap.DisplayName, ap.Email, t.LastModifiedDate as LastActivityDateTime
                from Test t
                    left join TestReviewer tr on t.ID = tr.TestID
                    join ApplicationPermission ap on tr.UserID = ap.UserId
                    inner join ItemRelationship ir on ir.TargetID = t.ID and ir.RelationshipType = 'Related'
                where ir.SourceID = @itemID
                    and t.IsDeleted = 0

                union

                select r.ID, 'Response' as TypeLabel, 'Response' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                from Response r
                    left join ResponseOwner ro on r.ID = ro.ResponseID
                    join ApplicationPermission ap on ro.UserID = ap.UserId
                    inner join ItemRelationship ir on ir.TargetID = r.ID and ir.RelationshipType = 'Related'
                where ir.SourceID = @itemID
                    and r.IsDeleted = 0

                union

                select r.ID, 'Risk' as TypeLabel, 'Risk' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                from Risk r
                    left join RiskOwner ro on r.ID = ro.RiskID
                    join ApplicationPermission ap on ro.UserID = ap.UserId
                    inner join ItemRelationship ir on ir.TargetID = r.ID and ir.RelationshipType = 'Related'
                where ir.SourceID = @itemID
                    and r.IsDeleted = 0

                union

                select o.ID, 'Objective' as TypeLabel, 'Objective' as Type, o.Name, o.Description, oo.UserID as OwnerID, oo.IsPrimary, ap.DisplayName, ap.Email, o.LastModifiedDate as LastActivityDateTime
                from Objective o
                    left join ObjectiveOwner oo on o.ID = oo.ObjectiveID
                    join ApplicationPermission ap on oo.UserID = ap.UserId
                    inner join ItemRelationship ir on ir.TargetID = o.ID and ir.RelationshipType = 'Related'
                where ir.SourceID = @itemID
                    and o.IsDeleted = 0
            ", new { itemID }, commandType: CommandType.Text);

            // Collapses the owner rows per item and applies the owner filters.
            return ResolveDomainResult(dtoResult, primaryOwnerID, ownerID);
        }

        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID)
        {
            // Only findings of the period, one row per owner with a permission row. Findings
            // without such an owner are left out.
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            var dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(@"
                select f.ID, 'Finding' as TypeLabel, 'Finding' as Type, f.Name, f.Description, fo.UserID as OwnerID, 0 as IsPrimary, ap.DisplayName, ap.Email, f.LastModifiedDate as LastActivityDateTime
                from Finding f
                    left join FindingOwner fo on f.ID = fo.FindingID
                    join ApplicationPermission ap on fo.UserID = ap.UserId
                where f.EvaluationPeriodID = @evaluationPeriodID
                    and f.IsDeleted = 0
            ", new { evaluationPeriodID }, commandType: CommandType.Text);

            return ResolveDomainResult(dtoResult, primaryOwnerID, ownerID);
        }

        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Soft-deleted findings are ignored, so their identifiers can be handed out again.
            var foundIdentifiers = context.Findings.Where(finding => finding.EvaluationPeriodId == evaluationPeriodID && !finding.IsDeleted).Select(finding => finding.Identifier).ToList();
            var identifierCounter = 1;

            while (true)
            {
                // The counter is formatted into the configured pattern. Each taken identifier,
                // compared case-insensitively, moves the counter up by one.
                var nextIdentifier = string.Format(_config["IdentifierPrefix:Finding"], identifierCounter.ToString());
                // Null identifiers are skipped. The loop ends because the list is finite: if the
                // values for 1 and 2 are taken and 3 is free, the third is returned.
                if (foundIdentifiers.Any(x => x != null && x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
                {
                    identifierCounter++;
                    continue;
                }

                return nextIdentifier;
            }
        }

        /// <summary>
        /// Delegates to the base repository with the Finding item type.
        /// </summary>
        public async Task<bool> HasRelatedItems(Guid id)
        {
            return await _baseRepository.HasRelatedItems(id, ItemTypeEnum.Finding);
        }
    }
}
