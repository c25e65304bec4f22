/*
 * Creates, reads, updates, deletes and restores risk records along with their owners and item
 * relationships. Writes and single-risk loads use an ApplicationContext created inside each
 * method, while the admin content searches run raw SQL through Dapper. Create and delete stamp the
 * current user from the identity service and a UTC time. After a change they send notifications
 * and audit entries through the injected repositories. A risk is tied to its process by a Parent
 * relationship whose target is the risk, and to objectives by Related relationships whose source
 * is the risk. New identifiers come from a configured format string and a counter, skipping
 * identifiers already used in the evaluation period.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Dapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.AdminContentSearch;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Instances hold only injected services. Every database access opens its own context or
    /// connection inside the method that needs it, so no tracked entities or connections live
    /// between calls.
    /// </summary>
    public class RiskRepository : IRiskRepository
    {
        /// <summary>
        /// Passed to every new ApplicationContext, and asked for the application connection string
        /// when the Dapper queries open a SqlConnection.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IValidationService _validationService;
        /// <summary>
        /// Read only for the "IdentifierPrefix:Risk" key, a format string whose {0} placeholder
        /// receives the identifier counter.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        private readonly IBaseRepository _baseRepository;
        /// <summary>
        /// Supplies the complex risk level for an occurrence and effect pair, and builds the change
        /// summary text for update notifications.
        /// </summary>
        private readonly IDefaultRepository _defaultRepository;
        private readonly INotificationRepository _notificationRepository;

        public RiskRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService,
            IValidationService validationService, IConfiguration config, IAuditControlChangeRepository auditControlChangeRepository, IBaseRepository baseRepository,
            IDefaultRepository defaultRepository, INotificationRepository notificationRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _validationService = validationService;
            _config = config;
            _auditControlChangeRepository = auditControlChangeRepository;
            _baseRepository = baseRepository;
            _defaultRepository = defaultRepository;
            _notificationRepository = notificationRepository;
        }

        /// <summary>
        /// The SQL queries return one row per item per owner, and this method folds them back into
        /// one row per item. For example, rows (A, owner1), (A, owner2) and (B, owner3) give item A
        /// with two owners and item B with one. The first row of each ID group supplies the item's
        /// own fields.
        /// </summary>
        private IEnumerable<Domain.AdminContentSearch.RelatedItemRow> ResolveDomainResult(IEnumerable<Data.DTOModels.RelatedItemRow> dtoResult)
        {
            var results = dtoResult.GroupBy(x => x.ID).Select(x => _mapper.Map<Domain.AdminContentSearch.RelatedItemRow>(x.First()))
                                .ToList();

            foreach (var item in results)
            {
                // Each item's owners come from every row sharing its ID, sorted by display name.
                // The query stays deferred, so Owners is re-evaluated over dtoResult each time it
                // is enumerated.
                var owners = dtoResult.Where(x => x.ID == item.ID).Select(o => new Domain.Owner
                {
                    UserID = o.OwnerID,
                    IsPrimary = o.IsPrimary,
                    DisplayName = o.DisplayName,
                    Email = o.Email
                })
               .OrderBy(x => x.DisplayName);

                item.Owners = owners;
            }

            // Items are sorted by type label and then by name. The result is still a deferred
            // query, and the callers materialize it with ToList.
            var sortedResults = results.OrderBy(x => x.TypeLabel)
                .ThenBy(x => x.Name);

            return sortedResults;
        }

        /// <summary>
        /// Fills in display names for the creator and last modifier from a permission list the
        /// caller has already loaded, so no query runs here. A user with no permission row shows as
        /// "Unknown" instead of throwing.
        /// </summary>
        private void SetUserBaseMetaData(Domain.Risk returnObj, List<Data.DTOModels.ApplicationPermission> existingAppPermissions)
        {
            var createdByUserPermission = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.CreatedById);
            returnObj.CreatedByDisplayName = createdByUserPermission?.DisplayName ?? "Unknown";

            var lastModifiedUserPermission = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.LastModifiedById);
            returnObj.LastModifiedByDisplayName = lastModifiedUserPermission?.DisplayName ?? "Unknown";
        }
        #region Actions
        /// <summary>
        /// Inserts the risk, its owners, its objective links and its parent process link inside one
        /// transaction. After the commit it reads the owners back and builds the returned risk,
        /// then notifies the owners and writes an audit entry.
        /// </summary>
        public async Task<Domain.Risk> CreateRisk(NewRisk newRisk)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();

            // The same user ID is recorded as both creator and last modifier.
            var assignedByUserID = (await _identityService.GetMyUserID());
            // All permissions are loaded once here so that SetUserBaseMetaData can resolve names
            // later without more queries.
            var existingAppPermissions = context.ApplicationPermissions.ToList();

            var dto = _mapper.Map<Data.DTOModels.Risk>(newRisk);
            dto.Id = Guid.NewGuid();
            dto.CreatedById = assignedByUserID;
            dto.LastModifiedById = assignedByUserID;
            // The time is stored in UTC. CreatedDate copies the same value, so both dates are
            // equal on a new risk.
            dto.LastModifiedDate = System.DateTime.Now.ToUniversalTime();
            dto.CreatedDate = dto.LastModifiedDate;
            // First() throws if the ApplicationSettings table has no rows.
            var appSetting = context.ApplicationSettings.First();
            // With complex risks enabled, the supplied RiskLevelId is replaced by the level mapped
            // from the occurrence and effect IDs, and the task is awaited synchronously through
            // Result. Otherwise the mapped value stays as it is.
            dto.RiskLevelId = appSetting.UseComplexRisks ? _defaultRepository.MapComplexRiskLevel(dto.PossibilityOfOccurrenceId.ToGuid(), dto.SignificanceOfEffectId.ToGuid()).Result.ID : dto.RiskLevelId;

            try
            {
                // The risk row is saved on its own first. Owners and links are saved by the second
                // SaveChangesAsync, and neither save becomes visible until the commit.
                await context.Risks.AddAsync(dto);
                await context.SaveChangesAsync();

                // Owners is enumerated with no null check, so a null list throws inside the try
                // and rolls the risk back.
                foreach (var owner in newRisk.Owners)
                    context.RiskOwners.Add(new Data.DTOModels.RiskOwner
                    {
                        RiskId = dto.Id,
                        UserId = owner.UserID,
                        IsPrimary = owner.IsPrimary
                    });

                // Related objectives are optional.
                if (!newRisk.RelatedObjectives.IsNull())
                {
                    foreach (var newRelatedItem in newRisk.RelatedObjectives)
                    {
                        context.ItemRelationships.Add(new Data.DTOModels.ItemRelationship
                        {
                            Id = Guid.NewGuid(),
                            SourceId = dto.Id,
                            SourceType = ItemTypeEnum.Risk.EnumToString(),
                            TargetId = newRelatedItem.ItemID,
                            TargetType = ItemTypeEnum.Objective.EnumToString(),
                            RelationshipType = ItemRelationshipTypeEnum.Related.EnumToString()
                        });
                    }
                }

                // Every created risk gets exactly one Parent link, with the process as source and
                // the risk as target. GetRisk and UpdateRisk find the process through this link.
                context.ItemRelationships.Add(new Data.DTOModels.ItemRelationship
                {
                    Id = Guid.NewGuid(),
                    SourceId = newRisk.ProcessID,
                    SourceType = ItemTypeEnum.Process.EnumToString(),
                    TargetId = dto.Id,
                    TargetType = ItemTypeEnum.Risk.EnumToString(),
                    RelationshipType = ItemRelationshipTypeEnum.Parent.EnumToString()
                });

                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception e)
            {
                // The failure is logged, both saves are rolled back and the original exception is
                // rethrown. The notification and audit steps below are never reached.
                Trace.WriteLine(e);
                await transaction.RollbackAsync();
                throw;
            }

            // RelatedObjectives is projected lazily from the input and stays null when the input
            // list was null.
            var returnObj = _mapper.Map<Domain.Risk>(dto);
            returnObj.RelatedObjectives = newRisk.RelatedObjectives?.Select(newRelatedItem => new Domain.RelatedItem
            {
                ItemID = newRelatedItem.ItemID
            });

            // Owners are read back from the database and inner-joined with ApplicationPermissions,
            // so an owner whose user has no permission row is left out. Ordering by IsPrimary puts
            // false before true, so non-primary owners come first, then each group is sorted by
            // name.
            var owners = context.RiskOwners
                .Join(context.ApplicationPermissions,
                riskOwner => riskOwner.UserId,
                applicationPermission => applicationPermission.UserId,
                (riskOwner, applicationPermission) => new { riskOwner, applicationPermission })
                .Where(output => output.riskOwner.RiskId == returnObj.ID)
                .Select(output => new Domain.Owner
                {
                    DisplayName = output.applicationPermission.DisplayName,
                    Email = output.applicationPermission.Email,
                    UserID = output.applicationPermission.UserId,
                    IsPrimary = output.riskOwner.IsPrimary
                })
                .OrderBy(x => x.IsPrimary)
                .ThenBy(x => x.DisplayName).ToList();

            returnObj.Owners = owners;
            
            SetUserBaseMetaData(returnObj, existingAppPermissions);

            // Every returned owner is notified of the creation before the audit entry is written.
            var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();
            await _notificationRepository.CreateUserNotification(usersToNotify, returnObj, NotificationTypeEnum.Risk, NotificationTriggerConditionEnum.Item_Created);

            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj);

            return returnObj;
        }

        /// <summary>
        /// Creates several risks in one transaction, saving after each risk so a failure on any
        /// risk rolls back all of them. A name that already exists in the period returns the stored
        /// risk instead of inserting a new one. The evaluation period is taken from the first
        /// input, so an empty sequence throws from First().
        /// </summary>
        public async Task<IEnumerable<Domain.Risk>> BatchCreateRisks(IEnumerable<NewRisk> newRisks)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();

            var assignedByUserID = (await _identityService.GetMyUserID());
            var existingAppPermissions = context.ApplicationPermissions.ToList();

            var returnval = new List<Domain.Risk>();
            // This list does not filter on IsDeleted, so a name that matches a soft-deleted risk
            // also counts as a duplicate.
            var existingRisks = await context.Risks.Where(risk => risk.EvaluationPeriodId == newRisks.First().EvaluationPeriodID).ToListAsync();
            // Holds identifiers of non-deleted risks only. ResolveIdentifierForBatchAdd appends
            // each new identifier it hands out, so later risks in the batch skip identifiers
            // already assigned.
            var foundIdentifiers = context.Risks.Where(risk => risk.EvaluationPeriodId == newRisks.First().EvaluationPeriodID && risk.IsDeleted == false).Select(r => r.Identifier).ToList();
            // The counter starts at 1. With a format such as "R{0}", the first candidate
            // identifier is "R1".
            var identifierCounter = 1;
            var nextIdentifier = string.Format(_config["IdentifierPrefix:Risk"], identifierCounter.ToString());
            var useComplexRisks = context.ApplicationSettings.First().UseComplexRisks;

            // Non-deleted lookup entries are loaded once for the whole batch and reused for every
            // risk.
            var possibilityOfOccurrences = context.PossibilityOfOccurrences
                .Where(possibilityOfOccurrence => !possibilityOfOccurrence.IsDeleted).ToList();

            var significanceOfEffects = context.SignificanceOfEffects
                .Where(significanceOfEffect => !significanceOfEffect.IsDeleted).ToList();

            try
            {
                foreach (var newRisk in newRisks)
                {
                    //Check for Duplicates Exiting
                    if (existingRisks.Any(existingRisk => existingRisk.Name.Equals(newRisk.Name)))
                    {
                        var existingRisk = existingRisks.First(p => p.Name.Equals(newRisk.Name));
                        returnval.Add(_mapper.Map<Domain.Risk>(existingRisk));
                        continue;
                    }

                    //Ensure Data
                    if (newRisk.PossibilityOfOccurrenceID.IsNullOrDefault())
                    {
                        var possibilityOfOccurrence = possibilityOfOccurrences.FirstOrDefault(x => x.Type.Equals(newRisk.PossibilityOfOccurrence));
                        newRisk.PossibilityOfOccurrenceID = possibilityOfOccurrence.IsNull() ? possibilityOfOccurrences.First(occurrence => occurrence.Type.Equals(0)).Id : possibilityOfOccurrence.Id;
                    }

                    // Significance of effect falls back the same way as possibility of occurrence.
                    if (newRisk.SignificanceOfEffectID.IsNullOrDefault())
                    {
                        var significanceOfEffect = significanceOfEffects.FirstOrDefault(x => x.Type.Equals(newRisk.SignificanceOfEffect));
                        newRisk.SignificanceOfEffectID = significanceOfEffect.IsNull() ? significanceOfEffects.First(effect => effect.Type.Equals(0)).Id : significanceOfEffect.Id;
                    }

                    var newDTO = _mapper.Map<Data.DTOModels.Risk>(newRisk);
                    newDTO.Id = Guid.NewGuid();
                    // The counter is passed by ref so that each risk continues searching from
                    // where the previous one stopped. The same starting string is passed every
                    // time, and the helper moves past it once that identifier is taken.
                    newDTO.Identifier = ResolveIdentifierForBatchAdd(foundIdentifiers, nextIdentifier, ref identifierCounter);
                    newDTO.CreatedById = assignedByUserID;
                    newDTO.LastModifiedById = assignedByUserID;
                    newDTO.LastModifiedDate = System.DateTime.Now.ToUniversalTime();
                    newDTO.CreatedDate = newDTO.LastModifiedDate;
                    // This chooses the risk level the same way CreateRisk does.
                    newDTO.RiskLevelId = useComplexRisks ? _defaultRepository.MapComplexRiskLevel(newDTO.PossibilityOfOccurrenceId.ToGuid(), newDTO.SignificanceOfEffectId.ToGuid()).Result.ID : newDTO.RiskLevelId;

                    context.Risks.Add(newDTO);

                    foreach (var owner in newRisk.Owners)
                        context.RiskOwners.Add(new Data.DTOModels.RiskOwner
                        {
                            RiskId = newDTO.Id,
                            UserId = owner.UserID,
                            IsPrimary = owner.IsPrimary
                        });

                    if (!newRisk.RelatedObjectives.IsNull())
                    {
                        foreach (var newRelatedItem in newRisk.RelatedObjectives)
                        {
                            context.ItemRelationships.Add(new Data.DTOModels.ItemRelationship
                            {
                                Id = Guid.NewGuid(),
                                SourceId = newDTO.Id,
                                SourceType = ItemTypeEnum.Risk.EnumToString(),
                                TargetId = newRelatedItem.ItemID,
                                TargetType = ItemTypeEnum.Objective.EnumToString(),
                                RelationshipType = ItemRelationshipTypeEnum.Related.EnumToString()
                            });
                        }
                    }

                    context.ItemRelationships.Add(new Data.DTOModels.ItemRelationship
                    {
                        Id = Guid.NewGuid(),
                        SourceId = newRisk.ProcessID,
                        SourceType = ItemTypeEnum.Process.EnumToString(),
                        TargetId = newDTO.Id,
                        TargetType = ItemTypeEnum.Risk.EnumToString(),
                        RelationshipType = ItemRelationshipTypeEnum.Parent.EnumToString()
                    });

                    // Each risk's save runs inside the shared transaction, which commits only
                    // after the loop ends.
                    await context.SaveChangesAsync();

                    var returnObj = _mapper.Map<Domain.Risk>(newDTO);
                    returnObj.RelatedObjectives = newRisk.RelatedObjectives?.Select(newRelatedItem => new Domain.RelatedItem
                    {
                        ItemID = newRelatedItem.ItemID
                    });

                    // Owners are built in memory from the input joined with the preloaded
                    // permissions, not re-read from the database. Owners without a permission row
                    // are dropped, and the ordering matches CreateRisk.
                    var owners = newRisk.Owners
                        .Join(existingAppPermissions,
                        riskOwner => riskOwner.UserID,
                        applicationPermission => applicationPermission.UserId,
                        (riskOwner, applicationPermission) => new { riskOwner, applicationPermission })
                        .Select(output => new Domain.Owner
                        {
                            DisplayName = output.applicationPermission.DisplayName,
                            Email = output.applicationPermission.Email,
                            UserID = output.applicationPermission.UserId,
                            IsPrimary = output.riskOwner.IsPrimary
                        })
                        .OrderBy(x => x.IsPrimary)
                        .ThenBy(x => x.DisplayName).ToList();

                    returnObj.Owners = owners;
                    
                    SetUserBaseMetaData(returnObj, existingAppPermissions);

                    var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();
                    // The notification is created synchronously for each risk, inside the loop and
                    // before the transaction commits.
                    _notificationRepository.CreateUserNotification(usersToNotify, returnObj, NotificationTypeEnum.Risk, NotificationTriggerConditionEnum.Item_Created).Wait();

                    returnval.Add(returnObj);
                }
                await transaction.CommitAsync();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                await transaction.RollbackAsync();
                throw;
            }

            // One batch audit call covers every returned risk, including existing risks returned
            // as duplicates.
            await _auditControlChangeRepository.BatchLogEntityChanges(AuditChangeTypeEnum.Create, returnval);

            return returnval;
        }

        /// <summary>
        /// A soft delete marks the risk deleted and stamps the modifier and time. A hard delete
        /// removes its owners, every relationship where the risk is source or target, and the risk
        /// row itself. Both paths notify the former owners and write an audit entry.
        /// </summary>
        public async Task DeleteRisk(Guid id, bool softDelete = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();

            var assignedByUserID = (await _identityService.GetMyUserID());

            // Owners are loaded with the risk so they can still be notified after a hard delete
            // removes their rows.
            var existing = await context.Risks.Include(risk => risk.RiskOwners).FirstOrDefaultAsync(risk => risk.Id == id);
            if (existing.IsNull())
                throw new NotFoundException();

            var existingOwners = existing.RiskOwners;
            // This snapshot is taken before any change so the audit entry can compare the old
            // state with the new one.
            var existingUnmodified = _mapper.Map<Data.DTOModels.Risk>(existing);
            if (softDelete)
            {
                existing.LastModifiedById = (await _identityService.GetMyUserID());
                existing.LastModifiedDate = System.DateTime.Now.ToUniversalTime();
                existing.IsDeleted = true;
            }
            else
            {
                //Remove All Owners for this Risk
                context.RiskOwners.RemoveRange(existingOwners);

                //Remove All Relationships for this Risk
                var existingRelatedItems = await context.ItemRelationships.Where(x => x.SourceId == id || x.TargetId == id).ToListAsync();
                // Relationships are removed in both directions, so the parent process link and the
                // objective links all go.
                context.ItemRelationships.RemoveRange(existingRelatedItems);

                context.Risks.Remove(existing);
            }
            await context.SaveChangesAsync();
            await transaction.CommitAsync();
            
            // The owner list was loaded before the delete, so it is still in memory after the
            // commit.
            var usersToNotify = existingOwners.Select(user => user.UserId).ToList();
            await _notificationRepository.CreateUserNotification(usersToNotify, existing, NotificationTypeEnum.Risk, NotificationTriggerConditionEnum.Item_Deleted);

            // The audit type follows the softDelete flag.
            await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        /// <summary>
        /// Clears the IsDeleted flag on a risk. The last modifier and modified date are left as
        /// they were. An unknown ID throws NotFoundException.
        /// </summary>
        public async Task RestoreRisk(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            var existing = await context.Risks.FindAsync(id);
            var existingUnmodified = _mapper.Map<Data.DTOModels.Risk>(existing);
            if (existing == null)
                throw new NotFoundException();
            existing.IsDeleted = false;

            context.Risks.Update(existing);

            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Restore, existing, existingUnmodified);

            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Loads one risk with its owners and related items. A missing ID throws NotFoundException.
        /// </summary>
        public async Task<Domain.Risk> GetRisk(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            var dto = await context.Risks.FirstOrDefaultAsync(x => x.Id == id);
            if (dto.IsNull())
                throw new NotFoundException();

            var returnObj = _mapper.Map<Domain.Risk>(dto);

            var possibilityOfOccurrence = context.PossibilityOfOccurrences.FirstOrDefault(possibilityOfOccurrence => possibilityOfOccurrence.Type.Equals(dto.PossibilityOfOccurrence));
            // The stored ID is kept when one is set. Only a risk without one gets the ID of the
            // lookup entry whose type matches the stored type. An unmatched type throws on .Id.
            returnObj.PossibilityOfOccurrenceID = returnObj.PossibilityOfOccurrenceID ?? possibilityOfOccurrence.Id;

            var significanceOfEffect = context.SignificanceOfEffects.FirstOrDefault(significanceOfEffect => significanceOfEffect.Type.Equals(dto.SignificanceOfEffect));
            returnObj.SignificanceOfEffectID = returnObj.SignificanceOfEffectID ?? significanceOfEffect.Id;

            // Owners are joined with permissions, so owners without a permission row are left out.
            // Non-primary owners come first, then each group is sorted by name.
            var owners = context.RiskOwners
                .Join(context.ApplicationPermissions,
                riskOwner => riskOwner.UserId,
                applicationPermission => applicationPermission.UserId,
                (riskOwner, applicationPermission) => new { riskOwner, applicationPermission })
                .Where(output => output.riskOwner.RiskId == returnObj.ID)
                .Select(output => new Domain.Owner
                {
                    DisplayName = output.applicationPermission.DisplayName,
                    Email = output.applicationPermission.Email,
                    UserID = output.applicationPermission.UserId,
                    IsPrimary = output.riskOwner.IsPrimary
                })
                .OrderBy(x => x.IsPrimary)
                .ThenBy(x => x.DisplayName).ToList();

            returnObj.Owners = owners;

            // The process is the source of the risk's Parent link. The related objectives are the
            // targets of the Risk->Objective links that CreateRisk writes.
            returnObj.ProcessID = (await context.ItemRelationships.FirstOrDefaultAsync(x => x.TargetId == returnObj.ID && x.SourceType == ItemTypeEnum.Process.EnumToString() && x.RelationshipType == ItemRelationshipTypeEnum.Parent.EnumToString()))?.SourceId;
            // Every link from this risk to an Objective-typed target counts, whatever its
            // RelationshipType.
            var relatedItems = await context.ItemRelationships.Where(x => x.SourceId == returnObj.ID && x.TargetType == ItemTypeEnum.Objective.EnumToString()).ToListAsync();
            
            returnObj.RelatedObjectives = relatedItems.Select(rItem => new Domain.RelatedItem
            {
                ItemID = rItem.TargetId
            });

            return returnObj;
        }

        /// <summary>
        /// Runs in two phases. Owner and relationship changes are saved and committed in a
        /// transaction first. Scalar fields are then compared one by one, copied onto the tracked
        /// entity and saved by the final SaveChangesAsync after the commit. Any field change sets
        /// notifyOwners, and the owners listed in the update are notified with a summary of what
        /// changed.
        /// </summary>
        public async Task UpdateRisk(UpdateRisk updated)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();

            // Current owners are included so they can be compared with the updated owner list by
            // UserId.
            var existing = await context.Risks.Include(risk => risk.RiskOwners).FirstOrDefaultAsync(x => x.Id == updated.ID);
            var existingUnmodified = _mapper.Map<Data.DTOModels.Risk>(existing);

            if (existing == null)
                throw new NotFoundException();

            // Remove owners
            var ownersToRemove = existing.RiskOwners.Where(existingOwner => !updated.Owners.Any(updatedOwner => existingOwner.UserId.Equals(updatedOwner.UserID)));
            context.RiskOwners.RemoveRange(ownersToRemove);

            // Only a different number of owners counts as an owner change. Swapping one owner for
            // another keeps the count the same and is not reported. The count is taken before the
            // new owners are added to existing.RiskOwners.
            var ownerStatement = existing.RiskOwners.Count != updated.Owners.Count();

            // add owners
            var ownersToAdd = updated.Owners.Where(updatedOwner => !existing.RiskOwners.Any(existingOwner => existingOwner.UserId.Equals(updatedOwner.UserID)));
            foreach (var owner in ownersToAdd)
                context.RiskOwners.Add(new Data.DTOModels.RiskOwner()
                {
                    RiskId = updated.ID,
                    UserId = owner.UserID,
                    IsPrimary = owner.IsPrimary
                });

            // Only scalar field changes set this flag. An owner change alone goes into the summary
            // but does not trigger a notification.
            var notifyOwners = false;

            // Update item relationships
            var myUserID = (await _identityService.GetMyUserID());

            // A null RelatedObjectives leaves the objective links untouched. A non-null list, even
            // an empty one, replaces all of them.
            if (!updated.RelatedObjectives.IsNull())
            {
                var existingObjectiveRelationships =
                    await context.ItemRelationships.Where(x => x.SourceId == updated.ID && x.TargetType == ItemTypeEnum.Objective.EnumToString()).ToListAsync();
                foreach (var relationship in existingObjectiveRelationships)
                    context.ItemRelationships.Remove(relationship);

                foreach (var newObjective in updated.RelatedObjectives)
                {
                    context.ItemRelationships.Add(new Data.DTOModels.ItemRelationship
                    {
                        Id = Guid.NewGuid(),
                        SourceId = updated.ID,
                        SourceType = ItemTypeEnum.Risk.EnumToString(),
                        TargetId = newObjective.ItemID,
                        TargetType = ItemTypeEnum.Objective.EnumToString(),
                        RelationshipType = ItemRelationshipTypeEnum.Related.EnumToString()
                    });
                }
            }

            // The process link is found by the risk as target and Process as source type. Only its
            // source is changed, and if no link exists none is created.
            var existingProcessRelationship = await context.ItemRelationships.FirstOrDefaultAsync(x => x.TargetId == updated.ID && x.SourceType == ItemTypeEnum.Process.EnumToString());
            if (existingProcessRelationship.IsNotNull())
            {
                var unmodifiedItemRelationship = _mapper.Map<Data.DTOModels.ItemRelationship>(existingProcessRelationship);
                existingProcessRelationship.SourceId = updated.ProcessID;
                context.ItemRelationships.Update(existingProcessRelationship);
                await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Update, existingProcessRelationship, unmodifiedItemRelationship);
            }

            // This save and commit cover only owners and relationships, because no scalar field
            // has been changed yet.
            await context.SaveChangesAsync();

            await transaction.CommitAsync();

            var lastModifiedById = (await _identityService.GetMyUserID());
            var lastModifiedDate = System.DateTime.Now.ToUniversalTime();

            // Each block below follows the same pattern: it compares the stored and updated
            // values, keeps a summary sentence or null, copies the new value and sets notifyOwners
            // when they differ.
            var nameStatement = !existing.Name.Equals(updated.Name);
            var nameChangedString = nameStatement ? $"Name changed, from \"{existing.Name}\" to \"{updated.Name}\"." : null;
            if (nameStatement)
            {
                existing.Name = updated.Name;
                notifyOwners = true;
            }

            var descriptionStatement = existing.Description != updated.Description;
            var descriptionUpdatedString = descriptionStatement ? "Description updated." : null;
            if (descriptionStatement)
            {
                existing.Description = updated.Description;
                notifyOwners = true;
            }

            var identifierStatement = existing.Identifier != updated.Identifier;
            var identifierChangedString = identifierStatement ? $"Identifier changed, from \"{existing.Identifier}\" to \"{updated.Identifier}\"." : null;
            if (identifierStatement)
            {
                existing.Identifier = updated.Identifier;
                notifyOwners = true;
            }

            var assessmentRationaleStatement = existing.AssessmentRationale != updated.AssessmentRationale;
            var assessmentRationaleUpdatedString = assessmentRationaleStatement ? "Assessment rationale updated." : null;
            if (assessmentRationaleStatement)
            {
                existing.AssessmentRationale = updated.AssessmentRationale;
                notifyOwners = true;
            }

            // Date and reason count as one change. If either differs, both are replaced and a
            // single sentence is produced.
            var identificationStatement = !existing.IdentificationDate.Equals(updated.IdentificationDate) || existing.IdentificationReason != updated.IdentificationReason;
            var identificationUpdatedString = identificationStatement ? "Identification updated." : null;
            if (identificationStatement)
            {
                existing.IdentificationDate = updated.IdentificationDate;
                existing.IdentificationReason = updated.IdentificationReason;
                notifyOwners = true;
            }

            var deactivationStatement = !existing.DeactivationDate.Equals(updated.DeactivationDate) || existing.DeactivationReason != updated.DeactivationReason;
            var deactivationUpdatedString = deactivationStatement ? "Deactivation updated." : null;
            if (deactivationStatement)
            {
                existing.DeactivationDate = updated.DeactivationDate;
                existing.DeactivationReason = updated.DeactivationReason;
                notifyOwners = true;
            }

            var statusStatement = !existing.Status.Equals(updated.Status);
            var statusChangedString = statusStatement ? $"Status changed, from \"{existing.Status}\" to \"{updated.Status}\"." : null;
            if (statusStatement)
            {
                existing.Status = updated.Status;
                notifyOwners = true;
            }

            // The lookup entry is found by the updated type and compared with the stored ID. An
            // unmatched type makes .Id throw.
            var possibilityOfOccurrence = context.PossibilityOfOccurrences.FirstOrDefault(possibilityOfOccurrence => possibilityOfOccurrence.Type.Equals(updated.PossibilityOfOccurrence));
            var possibilityOfOccurrenceStatement = !existing.PossibilityOfOccurrenceId.Equals(possibilityOfOccurrence.Id);
            var possibilityOfOccurrenceUpdatedString = possibilityOfOccurrenceStatement ? "Possibility of occurrence updated." : null;
            if (possibilityOfOccurrenceStatement)
            {
                existing.PossibilityOfOccurrenceId = possibilityOfOccurrence.Id;
                existing.PossibilityOfOccurrence = possibilityOfOccurrence.Type;
                notifyOwners = true;
            }
            // Significance of effect is resolved and compared the same way as possibility of
            // occurrence.
            var significanceOfEffect = context.SignificanceOfEffects.FirstOrDefault(significanceOfEffect => significanceOfEffect.Type.Equals(updated.SignificanceOfEffect));
            var significanceOfEffectStatement = !existing.SignificanceOfEffectId.Equals(significanceOfEffect.Id);
            var significanceOfEffectUpdatedString = significanceOfEffectStatement ? "Significance of effect updated." : null;
            if (significanceOfEffectStatement)
            {
                existing.SignificanceOfEffectId = significanceOfEffect.Id; 
                existing.SignificanceOfEffect = significanceOfEffect.Type;
                notifyOwners = true;
            }

            // Set the Risk Level
            var appSetting = context.ApplicationSettings.First();
            // With complex risks enabled, the level is recomputed from the occurrence and effect
            // IDs that may have just been updated, and it replaces whatever the update supplied.
            // The change check compares against updated.RiskLevelID and not against the recomputed
            // level.
            if (appSetting.UseComplexRisks)
            {
                var newRiskLevel = await _defaultRepository.MapComplexRiskLevel(existing.PossibilityOfOccurrenceId.ToGuid(),
                    existing.SignificanceOfEffectId.ToGuid());
                // First() throws if the stored RiskLevelId matches no RiskLevels row.
                var oldRiskLevel = context.RiskLevels.First(x => x.Id == existing.RiskLevelId);
                var riskLevelStatement = !existing.RiskLevelId.Equals(updated.RiskLevelID);
                var riskLevelString = riskLevelStatement ? $"Risk level changed, from \"{oldRiskLevel.Name}\" to \"{newRiskLevel.Name}\"." : null;
                if (riskLevelStatement) notifyOwners = true;
                existing.RiskLevelId = newRiskLevel.ID;
            }
            else if (!existing.RiskLevelId.Equals(updated.RiskLevelID))
            {
                existing.RiskLevelId = updated.RiskLevelID;
                notifyOwners = true;
            }

            var residualRiskLevelStatement = !existing.ResidualRiskLevelId.Equals(updated.ResidualRiskLevelID);
            var residualRiskLevelUpdatedString = residualRiskLevelStatement ? "Residual risk level updated." : null;
            if (residualRiskLevelStatement)
            {
                existing.ResidualRiskLevelId = updated.ResidualRiskLevelID;
                notifyOwners = true;
            }

            var assertionStatement = !existing.AssertionLink.Equals(updated.AssertionLink);
            var assertionChangedString = assertionStatement ? $"Assertion link changed, from \"{existing.AssertionLink}\" to \"{updated.AssertionLink}\"." : null;
            if (assertionStatement)
            {
                existing.AssertionLink = updated.AssertionLink;
                notifyOwners = true;
            }

            var natureStatement = existing.Nature != updated.Nature;
            var natureUpdatedString = natureStatement ? "Nature updated." : null;
            if (natureStatement)
            {
                existing.Nature = updated.Nature;
                notifyOwners = true;
            }

            var isSignificantRiskStatement = !existing.IsSignificantRisk.Equals(updated.IsSignificantRisk);
            var isSignificantRiskChangedString = isSignificantRiskStatement ? $"Designated as significant risk changed, from \"{existing.IsSignificantRisk}\" to \"{updated.IsSignificantRisk}\"." : null;
            if (isSignificantRiskStatement)
            {
                existing.IsSignificantRisk = updated.IsSignificantRisk;
                notifyOwners = true;
            }

            // First() throws if the current user has no permission row. The user's display name
            // heads the change summary.
            var currentUser = context.ApplicationPermissions.First(x => x.UserId == lastModifiedById);
            // Each sentence slot is null when its field did not change. The ownerStatement flag
            // tells the builder whether the owner count changed.
            var changeSummaryBuilder = _defaultRepository.CreateUpdateChangeSummaryBuilder(currentUser.DisplayName,
                new[] {
                    nameChangedString,
                    identifierChangedString,
                    descriptionUpdatedString,
                    assessmentRationaleUpdatedString,
                    identificationUpdatedString,
                    deactivationUpdatedString,
                    statusChangedString,
                    possibilityOfOccurrenceUpdatedString,
                    significanceOfEffectUpdatedString,
                    residualRiskLevelUpdatedString,
                    assertionChangedString,
                    natureUpdatedString,
                    isSignificantRiskChangedString
                },
                true, ownerStatement);

            // The notification is built even when nothing changed. It is created for the owners
            // only when notifyOwners is true.
            var updateNotification = new NewNotification { NotificationType = NotificationTypeEnum.Risk, NotificationTriggerCondition = NotificationTriggerConditionEnum.Item_Updated, ItemID = updated.ID,
                Content = changeSummaryBuilder.ToString(), Name = $"The risk \"{updated.Name}\" has been updated." };

            // Recipients are the owners in the update, which includes owners just added and
            // excludes owners just removed.
            updateNotification.UserIDs = updated.Owners.Select(user => user.UserID).ToList();
            if (notifyOwners)
                await _notificationRepository.CreateNotification(updateNotification);

            var returnValue = _mapper.Map<Domain.Risk>(existing);

            context.Risks.Update(existing);

            var ownersReturned = context.RiskOwners
                .Join(context.ApplicationPermissions,
                riskOwner => riskOwner.UserId,
                applicationPermission => applicationPermission.UserId,
                (riskOwner, applicationPermission) => new { riskOwner, applicationPermission })
                .Where(output => output.riskOwner.RiskId == existingUnmodified.Id)
                .Select(output => new Domain.Owner
                {
                    DisplayName = output.applicationPermission.DisplayName,
                    Email = output.applicationPermission.Email,
                    UserID = output.applicationPermission.UserId,
                    IsPrimary = output.riskOwner.IsPrimary
                })
                .OrderBy(x => x.IsPrimary)
                .ThenBy(x => x.DisplayName).ToList();

            returnValue.Owners = ownersReturned;
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Update, existing, existingUnmodified);

            // The scalar field changes made after the commit are written by this separate save.
            await context.SaveChangesAsync();
        }
        #endregion Actions

        #region Taken from Old Design
        #region Get

        /// <summary>
        /// Lists the non-deleted risks in an evaluation period whose name contains the search
        /// string, sorted by name. A null search string matches every risk. The value is passed as
        /// a parameter, but any % or _ characters in it still act as LIKE wildcards.
        /// </summary>
        public async Task<IEnumerable<Domain.AdminContentSearch.ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString)
        {
            await using var connection = new System.Data.SqlClient.SqlConnection(_connectionStringService.GetApplicationConnectionString());
            var parameters = new { name = searchString, EvaluationPeriodID = evaluationPeriodID };

            var output = await connection.QueryAsync<Domain.AdminContentSearch.ListItem>(
                 @"
                   select r.ID as ItemID, r.Name 
                   from Risk r
                   where (@name IS NULL OR r.Name like '%' + @name + '%')
                    and r.EvaluationPeriodID = @EvaluationPeriodID
                    and r.IsDeleted = 0
                   order by r.Name asc
                ",
                parameters,
                commandType: System.Data.CommandType.Text);

            return output;
        }

        /// <summary>
        /// Collects the items around one risk: its parent process, the risk itself, linked
        /// findings, its related objectives and linked responses. Each branch inner-joins
        /// ApplicationPermission after the owner left join, so an item with no owner rows yields no
        /// rows. UNION drops identical rows, and finding rows always report IsPrimary as 0.
        /// </summary>
        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using var connection = new System.Data.SqlClient.SqlConnection(_connectionStringService.GetApplicationConnectionString());
            var parameters = new { itemID = itemID };

            var dtoResult = await connection.QueryAsync<Data.DTOModels.RelatedItemRow>(
                 @"
                select p.ID, 'Process' as TypeLabel, 'Process' as Type, p.Name, p.Description, po.UserID as OwnerID, po.IsPrimary, ap.DisplayName, ap.Email, p.LastModifiedDate as LastActivityDateTime
                from Process p
	                left join ProcessOwner po on p.ID = po.ProcessID
					join ApplicationPermission ap on po.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.SourceID = p.ID and ir.RelationshipType = 'Parent'
                where ir.TargetID = @itemID
	                and p.IsDeleted = 0 

                union

                select r.ID, 'Risk' as TypeLabel, 'Risk' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                From Risk r
	                left Join RiskOwner ro on r.ID = ro.RiskID
					join ApplicationPermission ap on ro.UserID = ap.UserId
                    where r.ID = @itemID
	                    and r.IsDeleted = 0

                union

                select f.ID, 'Finding' as TypeLabel, 'Finding' as Type, f.Name, f.Description, fo.UserID as OwnerID, 0 as IsPrimary, ap.DisplayName, ap.Email, f.LastModifiedDate as LastActivityDateTime
                from Finding f
	                left join FindingOwner fo on f.ID = fo.FindingID
					join ApplicationPermission ap on fo.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.SourceID = f.ID and ir.RelationshipType = 'Related'
                where ir.TargetID = @itemID
	                and f.IsDeleted = 0 
        
                union

                select o.ID, 'Objective' as TypeLabel, 'Objective' as Type, o.Name, o.Description, oo.UserID as OwnerID, oo.IsPrimary, ap.DisplayName, ap.Email, o.LastModifiedDate as LastActivityDateTime
                from Objective o
	                left join ObjectiveOwner oo on o.ID = oo.ObjectiveID
					join ApplicationPermission ap on oo.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.TargetID = o.ID and ir.RelationshipType = 'Related'
                where ir.SourceID = @itemID
	                and o.IsDeleted = 0 

                union

                select r.ID, 'Response' as TypeLabel, 'Response' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                from Response r
	                left join ResponseOwner ro on r.ID = ro.ResponseID
					join ApplicationPermission ap on ro.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.SourceID = r.ID and ir.RelationshipType = 'Related'
                where ir.TargetID = @itemID
	                and r.IsDeleted = 0 
                ",
                parameters,
                commandType: System.Data.CommandType.Text);

            // The per-owner rows are folded into one row per item, and each item gets its owner
            // list.
            var fullSet = ResolveDomainResult(dtoResult);

            // With primaryOwnerID set, only items where that user is a primary owner are kept.
            // With ownerID set, only items where that user is a non-primary owner are kept. A null
            // value applies no filter, so with both null every item that has at least one owner is
            // kept.
            fullSet = fullSet.Where(f => f.Owners.Any(o => (primaryOwnerID == null || (primaryOwnerID != null && o.UserID == primaryOwnerID && o.IsPrimary == true))) && f.Owners.Any(o => (ownerID == null || (ownerID != null && o.UserID == ownerID && o.IsPrimary != true))));

            return fullSet.ToList();
        }

        /// <summary>
        /// Lists every non-deleted risk in the period with its owners. Rows are folded and filtered
        /// by owner the same way as GetAdminContentRelatedItems.
        /// </summary>
        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using var connection = new System.Data.SqlClient.SqlConnection(_connectionStringService.GetApplicationConnectionString());
            var parameters = new { evaluationPeriodID = evaluationPeriodID };

            var dtoResult = await connection.QueryAsync<Data.DTOModels.RelatedItemRow>(
                 @"
                select r.ID, 'Risk' as TypeLabel, 'Risk' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                From Risk r
			    left Join RiskOwner ro on r.ID = ro.RiskID
			    join ApplicationPermission ap on ro.UserID = ap.UserId
                where EvaluationPeriodID = @evaluationPeriodID
	                and r.IsDeleted = 0
                ",
                parameters,
                commandType: System.Data.CommandType.Text);

            var fullSet = ResolveDomainResult(dtoResult);

            fullSet = fullSet.Where(f => f.Owners.Any(o => (primaryOwnerID == null || (primaryOwnerID != null && o.UserID == primaryOwnerID && o.IsPrimary == true))) && f.Owners.Any(o => (ownerID == null || (ownerID != null && o.UserID == ownerID && o.IsPrimary != true))));

            return fullSet.ToList();
        }

        /// <summary>
        /// Returns the non-deleted risks in a period. When isTrimmed is false, each risk also gets
        /// its owners, through one query per risk, and its creator and modifier names. When
        /// isTrimmed is true, only the mapped fields are returned.
        /// </summary>
        public async Task<IEnumerable<Domain.Risk>> GetAllRisks(Guid evaluationPeriodID, bool isTrimmed = false)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var dto = context.Risks.Where(x => x.EvaluationPeriodId == evaluationPeriodID && x.IsDeleted == false).ToList();
            // Permissions are loaded once and shared by every SetUserBaseMetaData call in the
            // loop.
            var existingAppPermissions = context.ApplicationPermissions.ToList();

            var returnval = new List<Domain.Risk>();

            dto.ForEach(item =>
            {
                var returnObj = _mapper.Map<Domain.Risk>(item);

                if (!isTrimmed)
                {
                    var owners = context.RiskOwners
                        .Join(context.ApplicationPermissions,
                        riskOwner => riskOwner.UserId,
                        applicationPermission => applicationPermission.UserId,
                        (riskOwner, applicationPermission) => new { riskOwner, applicationPermission })
                        .Where(output => output.riskOwner.RiskId == returnObj.ID)
                        .Select(output => new Domain.Owner
                        {
                            DisplayName = output.applicationPermission.DisplayName,
                            Email = output.applicationPermission.Email,
                            UserID = output.applicationPermission.UserId,
                            IsPrimary = output.riskOwner.IsPrimary
                        })
                        .OrderBy(x => x.IsPrimary)
                        .ThenBy(x => x.DisplayName).ToList();
                    returnObj.Owners = owners;
                    
                    SetUserBaseMetaData(returnObj, existingAppPermissions);
                }


                returnval.Add(returnObj);
            });

            return returnval;
        }

        /// <summary>
        /// Collects the owners of every non-deleted risk in the period. The riskIds query is not
        /// materialized, so it becomes part of the owners query.
        /// </summary>
        public async Task<List<Domain.Owner>> GetAllRiskOwners(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var riskIds = context.Risks.Where(c => c.EvaluationPeriodId == evaluationPeriodID && c.IsDeleted == false).Select(output => output.Id);

            // Distinct compares whole Owner projections. A user who is primary on one risk and
            // non-primary on another therefore appears twice, once for each IsPrimary value.
            var allOwners = context.RiskOwners
                .Join(context.ApplicationPermissions,
                riskOwner => riskOwner.UserId,
                applicationPermission => applicationPermission.UserId,
                (riskOwner, applicationPermission) => new { riskOwner, applicationPermission })
                .Where(output => riskIds.Contains(output.riskOwner.RiskId))
                .Select(output => new Domain.Owner
                {
                    DisplayName = output.applicationPermission.DisplayName,
                    Email = output.applicationPermission.Email,
                    UserID = output.applicationPermission.UserId,
                    IsPrimary = output.riskOwner.IsPrimary
                })
                .Distinct()
                .OrderBy(x => x.IsPrimary)
                .ThenBy(x => x.DisplayName).ToList();

            return allOwners;
        }

        /// <summary>
        /// Returns the first identifier, counting up from 1, that no non-deleted risk in the period
        /// uses, ignoring case. For example, with format "R{0}" and existing identifiers "R1" and
        /// "r2", counters 1 and 2 are taken and "R3" is returned. With existing identifiers "R1"
        /// and "R3", the result is "R2".
        /// </summary>
        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            var foundIdentifiers = context.Risks.Where(r => r.EvaluationPeriodId == evaluationPeriodID && r.IsDeleted == false).Select(r => r.Identifier).ToList();
            var identifierCounter = 1;

            while (true)
            {
                var nextIdentifier = string.Format(_config["IdentifierPrefix:Risk"], identifierCounter.ToString());
                if (foundIdentifiers.Any(x => x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
                {
                    identifierCounter++;
                    continue;
                }

                return nextIdentifier;
            }
        }

        /// <summary>
        /// Starts from the given candidate and advances the shared counter until a formatted
        /// identifier is free, ignoring case. For example, with found identifiers {"R1"} and
        /// counter 1, "R1" is taken, so the counter becomes 2 and "R2" is returned. The next call
        /// in the batch starts from "R1" again, finds "R1" and "R2" taken and returns "R3".
        /// </summary>
        private string ResolveIdentifierForBatchAdd(List<string> foundIdentifiers, string nextIdentifier, ref int identifierCounter)
        {
            while (true)
            {
                if (foundIdentifiers.Any(x => x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
                {
                    identifierCounter++;
                    nextIdentifier = string.Format(_config["IdentifierPrefix:Risk"], identifierCounter.ToString());
                    continue;
                }

                // The chosen identifier is recorded so later calls in the same batch will not hand
                // it out again.
                foundIdentifiers.Add(nextIdentifier);
                return nextIdentifier;
            }
        }

        #endregion Get

        /// <summary>
        /// The check is delegated to the base repository, with Risk as the item type.
        /// </summary>
        public async Task<bool> HasRelatedItems(Guid id)
        {
            return await _baseRepository.HasRelatedItems(id, ItemTypeEnum.Risk);
        }

        #endregion Taken from Old Design
    }
}
