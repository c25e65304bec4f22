/*
 * Creates, reads, updates, deletes and restores requirements, each of which belongs to an
 * evaluation period. Each requirement has owner, standard and citation join rows, plus a Parent
 * item relationship whose source is a component. Write methods open their own ApplicationContext,
 * usually inside a transaction, and save the requirement and its join rows. They then build a
 * domain object with owner display names, standards and citations, and send notifications and
 * audit entries through the injected repositories. Admin search methods run raw SQL through Dapper
 * and fold the one-row-per-owner results into one row per item. Identifiers are produced from the
 * configured "IdentifierPrefix:Requirement" format and a counter that starts at 1, skipping values
 * already taken by non-deleted requirements of the same period.
 */
using AutoMapper;
using Dapper;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Domain;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Configuration;
using GALBERIX.ISQM.Domain.Request;
using Microsoft.AspNetCore.Http;
using GALBERIX.ISQM.Domain.Report;

namespace GALBERIX.ISQM.Data
{
    public class RequirementRepository : IRequirementRepository
    {
        /// <summary>
        /// Supplies the connection for both paths: it is passed to each new ApplicationContext and
        /// also gives the raw string for the Dapper SqlConnection queries.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IValidationService _validationService;
        /// <summary>
        /// Read only for "IdentifierPrefix:Requirement", which is used as a composite format string
        /// whose {0} receives the identifier counter.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly IDefaultRepository _defaultRepository;
        private readonly ICitationRepository _citationRepository;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        private readonly IBaseRepository _baseRepository;
        private readonly INotificationRepository _notificationRepository;

        public RequirementRepository(IConnectionStringService connectionStringService,
                              IMapper mapper,
                              IIdentityService identityService,
                              IValidationService validationService,
                              IConfiguration config,
                              IDefaultRepository defaultRepository,
                              IAuditControlChangeRepository auditControlChangeRepository,
                              ICitationRepository citationRepository,
                              IBaseRepository baseRepository,
                              INotificationRepository notificationRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _validationService = validationService;
            _config = config;
            _defaultRepository = defaultRepository;
            _auditControlChangeRepository = auditControlChangeRepository;
            _citationRepository = citationRepository;
            _baseRepository = baseRepository;
            _notificationRepository = notificationRepository;
        }

        /// <summary>
        /// Rebuilds one row per item from SQL output that has one row per owner. Rows are grouped
        /// by ID and the first row of each group is mapped. Then every row with that ID becomes an
        /// Owner. Example: rows (A, owner1), (A, owner2), (B, owner3) give item A with two owners
        /// and item B with one.
        /// </summary>
        private IEnumerable<Domain.AdminContentSearch.RelatedItemRow> ResolveDomainResult(IEnumerable<DTOModels.RelatedItemRow> dtoResult)
        {
            List<Domain.AdminContentSearch.RelatedItemRow> fullSet = dtoResult.GroupBy(x => x.ID)
                .Select(x => _mapper.Map<Domain.AdminContentSearch.RelatedItemRow>(x.First()))
                .ToList();

            foreach (Domain.AdminContentSearch.RelatedItemRow item in fullSet)
            {
                // This query is deferred over dtoResult, so the owner list is rebuilt by scanning
                // all rows each time item.Owners is enumerated.
                var owners = from o in dtoResult
                    where o.ID == item.ID
                    select new Owner
                    {
                        UserID = o.OwnerID,
                        IsPrimary = o.IsPrimary,
                        DisplayName = o.DisplayName,
                        Email = o.Email
                    };
                item.Owners = owners.OrderBy(x => x.DisplayName);
            }

            // The sort is by TypeLabel and then by Name. The result stays a deferred ordered
            // sequence; callers filter it and then call ToList.
            IEnumerable<Domain.AdminContentSearch.RelatedItemRow> results = fullSet.OrderBy(x => x.TypeLabel).ThenBy(x => x.Name);
            return results;
        }

        /// <summary>
        /// Resolves the creator and last-modifier display names from a permissions list the caller
        /// has already loaded, so no query runs here. A user ID with no matching permission row
        /// gets "Unknown".
        /// </summary>
        private void SetUserBaseMetaData(Domain.Requirement returnObj, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            var createdBy = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.CreatedById);
            returnObj.CreatedByDisplayName = createdBy?.DisplayName ?? "Unknown";

            var lastModifiedBy = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.LastModifiedById);
            returnObj.LastModifiedByDisplayName = lastModifiedBy?.DisplayName ?? "Unknown";
        }

        /// <summary>
        /// Inserts one requirement with its owners, standards, citations and parent component link,
        /// commits, and then returns the domain view. It also notifies the owners and writes a
        /// Create audit entry.
        /// </summary>
        public async Task<Domain.Requirement> CreateRequirement(NewRequirement newRequirement)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            {
                //Concurrency: if a requirement is added at the same moment in two threads, it can be added twice before
                // the percolating save occurs. This explicitly prevents that from occurring.
                var transaction = await context.Database
                    .BeginTransactionAsync();
                try
                {
                    // The same user ID is stamped as both creator and last modifier.
                    var myUserID = await _identityService.GetMyUserID(); //database read

                    // Loaded before the insert so that SetUserBaseMetaData can resolve names later
                    // without another query.
                    var existingAppPermissions = context.ApplicationPermissions.ToList();

                    var requirement = _mapper.Map<DTOModels.Requirement>(newRequirement);

                    // The key is assigned on the client, so the join rows added below can
                    // reference it directly.
                    requirement.Id = Guid.NewGuid();
                    requirement.CreatedById = myUserID;
                    requirement.LastModifiedById = myUserID;
                    // CreatedDate is copied from LastModifiedDate, so both hold the identical UTC
                    // instant.
                    requirement.LastModifiedDate = DateTime.Now.ToUniversalTime();
                    requirement.CreatedDate = requirement.LastModifiedDate;

                    // Runs before the inner try. An exception here skips the explicit rollback
                    // branch, but it still reaches the outer finally, which disposes the
                    // uncommitted transaction.
                    var citations = await _citationRepository.BatchCreateCitations(newRequirement.Citations);

                    try
                    {
                        await context.Requirements.AddAsync(requirement);

                        await context.SaveChangesAsync(); //database write must occur prior to dependent join writes

                        // Each entry in the request adds one owner row. Duplicate entries are not
                        // filtered here.
                        foreach (var owner in newRequirement.Owners)
                        {
                            context.RequirementOwners.Add
                            (
                                new RequirementOwner
                                {
                                    RequirementId = requirement.Id,
                                    UserId = owner.UserID,
                                    IsPrimary = owner.IsPrimary
                                }
                            );
                        }

                        foreach (var standard in newRequirement.Standards)
                        {
                            context.RequirementStandards.Add
                            (
                                new RequirementStandard
                                {
                                    RequirementId = requirement.Id,
                                    StandardId = standard.ID
                                }
                            );
                        }

                        foreach (var citation in citations)
                        {
                            context.RequirementCitations.Add
                            (
                                new RequirementCitation
                                {
                                    RequirementId = requirement.Id,
                                    CitationId = citation.ID
                                }
                            );
                        }

                        // This Parent link has the component as source and the new requirement as
                        // target. UpdateRequirement looks up this same shape to detect a parent
                        // change, and GetAllRequirementsByComponents matches it to find a
                        // component's requirements.
                        context.ItemRelationships.Add(new DTOModels.ItemRelationship
                        {
                            Id = Guid.NewGuid(),
                            SourceId = newRequirement.ComponentID,
                            SourceType = ItemTypeEnum.Component.EnumToString(),
                            TargetId = requirement.Id,
                            TargetType = ItemTypeEnum.Requirement.EnumToString(),
                            RelationshipType = ItemRelationshipTypeEnum.Parent.EnumToString()
                        });

                        await context.SaveChangesAsync(); //database write must occur prior to dependent join writes

                        // Nothing is committed until both saves succeed. Any failure inside this
                        // block is traced, rolled back and rethrown with its original stack.
                        await transaction.CommitAsync();
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(e); //log stack before rolling back and throwing
                        await transaction.RollbackAsync();
                        throw;
                    }

                    // From here on, the work happens after the commit. A failure in notification
                    // or auditing no longer undoes the inserted requirement.
                    var returnObj = _mapper.Map<Domain.Requirement>(requirement);
                    // Owners are read back from the database through an inner join on
                    // ApplicationPermissions, so an owner without a permission row is left out.
                    // Sorting by IsPrimary ascending puts false before true, so non-primary owners
                    // are listed first, then by display name.
                    var owners = context.RequirementOwners.Join(context.ApplicationPermissions,
                            requirementOwner => requirementOwner.UserId,
                            applicationPermission => applicationPermission.UserId,
                            (requirementOwner, applicationPermission) => new {requirementOwner, applicationPermission})
                        .Where(output => output.requirementOwner.RequirementId == returnObj.ID)
                        .Select(output => new Owner
                        {
                            DisplayName = output.applicationPermission.DisplayName,
                            Email = output.applicationPermission.Email,
                            UserID = output.applicationPermission.UserId,
                            IsPrimary = output.requirementOwner.IsPrimary
                        })
                        .OrderBy(x => x.IsPrimary)
                        .ThenBy(x => x.DisplayName).ToList();

                    returnObj.Owners = owners;
                    // This Select is lazy. Each standard is fetched, blocking on .Result, only
                    // when Standards is enumerated, and it is fetched again on every enumeration.
                    returnObj.Standards = newRequirement.Standards.Select(newStandard =>
                        _defaultRepository.GetStandard(newStandard.ID).Result
                    );
                    returnObj.Citations = citations;
                    SetUserBaseMetaData(returnObj, existingAppPermissions);

                    // Every owner in the joined list is notified. Owners dropped by the join above
                    // are not notified.
                    var usersToNotify = returnObj.Owners.Select(user => user.UserID)
                        .ToList();

                    await _notificationRepository.CreateUserNotification(usersToNotify, returnObj,
                        NotificationTypeEnum.Requirement, NotificationTriggerConditionEnum.Item_Created); //database writes for notification

                    // A previous state of null marks this entry as a creation.
                    await _auditControlChangeRepository.LogEntityChange<Domain.Requirement>(AuditChangeTypeEnum.Create, returnObj, null);

                    return returnObj;
                }
                finally
                {
                    // Disposing a transaction that was never committed rolls it back, so this also
                    // covers failures outside the inner try.
                    if (transaction != null)
                        await transaction.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Creates many requirements in one transaction. An item whose name already exists in the
        /// period is not inserted; the existing requirement is returned in its place. The input
        /// must be non-empty, because First() on an empty sequence throws. The first item's
        /// EvaluationPeriodID is used for every lookup, so all items are treated as belonging to
        /// that period.
        /// </summary>
        public async Task<IEnumerable<Domain.Requirement>> BatchCreateRequirements(IEnumerable<NewRequirement> newRequirements)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            {
                //Concurrency: if a requirement is added at the same moment in two threads, it can be added twice before
                // the percolating save occurs. This explicitly prevents that from occurring.
                var transaction = await context.Database
                    .BeginTransactionAsync();
                try
                {
                    var myUserID = await _identityService.GetMyUserID(); //database read
                    var existingAppPermissions = context.ApplicationPermissions.ToList();
                    var requirements = new List<Domain.Requirement>();

                    // Soft-deleted requirements are included here. A name that matches a deleted
                    // requirement therefore returns that deleted record instead of creating a new
                    // one.
                    var existingRequirements = await context.Requirements.Where(requirement =>
                            requirement.EvaluationPeriodId == newRequirements.First().EvaluationPeriodID)
                        .ToListAsync();

                    // Only identifiers of non-deleted requirements count as taken, so identifiers
                    // of deleted requirements can be handed out again.
                    var foundIdentifiers = context.Requirements.Where(requirement => requirement.EvaluationPeriodId == newRequirements.First().EvaluationPeriodID && requirement.IsDeleted == false)
                        .Select(r => r.Identifier).ToList();

                    // The counter is shared across the whole batch and is advanced by reference in
                    // ResolveIdentifierForBatchAdd. nextIdentifier itself stays at the counter-1
                    // value for every call.
                    int identifierCounter = 1;
                    var nextIdentifier = string.Format(_config["IdentifierPrefix:Requirement"], identifierCounter.ToString());

                    try
                    {
                        foreach (var newRequirement in newRequirements)
                        {
                            // The name match uses string.Equals, so it is exact and
                            // case-sensitive. A matched requirement is mapped without owners,
                            // standards or citations and is not saved again.
                            if (existingRequirements.Any(existingRequirement => existingRequirement.Name.Equals(newRequirement.Name)))
                            {
                                var existingRequirement = existingRequirements.First(match => match.Name.Equals(newRequirement.Name));
                                requirements.Add(_mapper.Map<Domain.Requirement>(existingRequirement));
                            }
                            else
                            {
                                var newDTO = _mapper.Map<DTOModels.Requirement>(newRequirement);
                                newDTO.Id = Guid.NewGuid();

                                // Each assigned identifier is added to foundIdentifiers inside the
                                // helper, so later items in the batch skip it.
                                newDTO.Identifier = ResolveIdentifierForBatchAdd(foundIdentifiers, nextIdentifier, ref identifierCounter);

                                newDTO.CreatedById = myUserID;
                                newDTO.LastModifiedById = myUserID;
                                // Each new item gets its own timestamp, so CreatedDate can differ
                                // slightly between items in one batch.
                                newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
                                newDTO.CreatedDate = newDTO.LastModifiedDate;

                                context.Requirements.Add(newDTO);

                                foreach (var owner in newRequirement.Owners)
                                    context.RequirementOwners.Add(
                                        new RequirementOwner
                                        {
                                            RequirementId = newDTO.Id, UserId = owner.UserID, IsPrimary = owner.IsPrimary
                                        });

                                foreach (var standard in newRequirement.Standards)
                                    context.RequirementStandards.Add(
                                        new RequirementStandard { RequirementId = newDTO.Id, StandardId = standard.ID });

                                // Citations are created per item, inside the loop and outside this
                                // context's change tracking.
                                IEnumerable<Domain.Citation> citations =
                                    await _citationRepository.BatchCreateCitations(newRequirement.Citations);
                                foreach (var citation in citations)
                                    context.RequirementCitations.Add(new RequirementCitation { RequirementId = newDTO.Id, CitationId = citation.ID });

                                context.ItemRelationships.Add(new DTOModels.ItemRelationship
                                {
                                    Id = Guid.NewGuid(),
                                    SourceId = newRequirement.ComponentID,
                                    SourceType = ItemTypeEnum.Component.EnumToString(),
                                    TargetId = newDTO.Id,
                                    TargetType = ItemTypeEnum.Requirement.EnumToString(),
                                    RelationshipType = ItemRelationshipTypeEnum.Parent.EnumToString()
                                });

                                // Each item's rows are flushed before the next item is processed,
                                // but all of them stay uncommitted until the commit after the
                                // loop.
                                await context.SaveChangesAsync(); //database write must occur prior to dependent join writes

                                var returnObj = _mapper.Map<Domain.Requirement>(newDTO);

                                // Unlike CreateRequirement, owners here come from the request
                                // joined in memory against the preloaded permission list, not from
                                // a database read. Owners without a permission row are dropped,
                                // and the ordering again puts non-primary owners first.
                                var owners = newRequirement.Owners.ToList().Join(existingAppPermissions,
                                    requirementOwner => requirementOwner.UserID,
                                    applicationPermission => applicationPermission.UserId,
                                    (requirementOwner, applicationPermission) => new
                                        { requirementOwner, applicationPermission })
                                    .Select(output => new Owner
                                    {
                                        DisplayName = output.applicationPermission.DisplayName,
                                        Email = output.applicationPermission.Email,
                                        UserID = output.applicationPermission.UserId,
                                        IsPrimary = output.requirementOwner.IsPrimary
                                    })
                                    .OrderBy(x => x.IsPrimary)
                                    .ThenBy(x => x.DisplayName).ToList();

                                returnObj.Owners = owners;
                                returnObj.Standards = newRequirement.Standards.Select(newStandard =>
                                    _defaultRepository.GetStandard(newStandard.ID).Result);
                                returnObj.Citations = citations;
                                SetUserBaseMetaData(returnObj, existingAppPermissions);

                                //Notification
                                var usersToNotify = returnObj.Owners.Select(user => user.UserID)
                                    .ToList();

                                // .Wait() blocks the thread and wraps failures in an
                                // AggregateException. That exception is still caught below, which
                                // rolls back the whole batch.
                                _notificationRepository.CreateUserNotification(usersToNotify, returnObj,
                                    NotificationTypeEnum.Requirement,
                                    NotificationTriggerConditionEnum.Item_Created).Wait(); //database writes for notification

                                requirements.Add(returnObj);
                            }
                        }

                        // A single commit covers every item, so one failing item undoes all
                        // inserts in the batch.
                        await transaction.CommitAsync();
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(e); //log stack before rolling back and throwing
                        await transaction.RollbackAsync();
                        throw;
                    }

                    // The audit is written after the commit and covers every returned requirement,
                    // including existing ones matched by name.
                    await _auditControlChangeRepository.BatchLogEntityChanges(AuditChangeTypeEnum.Create, requirements);
                    return requirements;
                }
                finally
                {
                    if (transaction != null)
                        await transaction.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Soft delete, the default, only flags the requirement and keeps its join rows. Hard
        /// delete also removes owners, standards, citations and relationships that target it. In
        /// both cases owners are notified and an audit entry records the before and after states.
        /// </summary>
        public async Task DeleteRequirement(Guid id, bool softDelete = true)
        {
            // Not declared with using. Both the context and the transaction are disposed in the
            // nested finally blocks below.
            var context = new ApplicationContext(_connectionStringService);
            try
            {
                var transaction = await context.Database.BeginTransactionAsync();
                try
                {
                    var myUserID = await _identityService.GetMyUserID(); //database read
                    var existing = await context.Requirements.Include(requirement => requirement.RequirementOwners)
                        .FirstOrDefaultAsync(requirement => requirement.Id == id);
                    // Thrown inside the transaction's try, so the finally still disposes the
                    // transaction.
                    if (existing.IsNull()) throw new NotFoundException();

                    var existingUnmodified = _mapper.Map<DTOModels.Requirement>(existing); //deep copy - explicitly remove the reference to the existing graph
                    // The owners are captured before any removal so they can still be notified
                    // after a hard delete. In soft mode they stay in the database as well.
                    var existingOwners = existing.RequirementOwners;
                    if (softDelete)
                    {
                        //Set deleted flag to true, no other records will be deleted
                        existing.LastModifiedById = await _identityService.GetMyUserID();
                        existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                        existing.IsDeleted = true;
                    }
                    else
                    {
                        // Owners come from the Include above, while standards, citations and
                        // relationships are loaded here just to be removed. All removals are
                        // staged and written in the single save below.
                        context.RequirementOwners.RemoveRange(existingOwners);

                        var existingStandards =
                            await context.RequirementStandards.Where(x => x.RequirementId == id).ToListAsync();
                        context.RequirementStandards.RemoveRange(existingStandards);

                        var existingCitations =
                            await context.RequirementCitations.Where(x => x.RequirementId == id).ToListAsync();
                        context.RequirementCitations.RemoveRange(existingCitations);
                        
                        // Only relationships where this requirement is the target are removed,
                        // such as its Parent link. Rows that name it as the source are left
                        // untouched.
                        var existingRelationships =
                            await context.ItemRelationships.Where(x => x.TargetId == id).ToListAsync();
                        context.ItemRelationships.RemoveRange(existingRelationships);

                        //Remove record completely from database
                        context.Requirements.Remove(existing);
                    }

                    // The notification and audit run after this save but before the commit. If
                    // either one throws, the transaction is disposed uncommitted and the delete is
                    // rolled back.
                    await context.SaveChangesAsync(); //database write

                    var usersToNotify = existingOwners.Select(user => user.UserId).ToList();
                    await _notificationRepository.CreateUserNotification(usersToNotify, existing,
                        NotificationTypeEnum.Requirement, NotificationTriggerConditionEnum.Item_Deleted); //database writes for notification

                    // The change type follows the softDelete flag. The mapped copy taken before
                    // any change serves as the previous state.
                    await _auditControlChangeRepository.LogEntityChange<DTOModels.Requirement>(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);

                    await transaction.CommitAsync();
                    return;
                }
                finally
                {
                    if (transaction != null)
                        await transaction.DisposeAsync();
                }
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }
        }

        /// <summary>
        /// Clears the soft-delete flag only. Owner, standard, citation and relationship rows were
        /// kept by the soft delete, so they come back with it. No transaction is used.
        /// </summary>
        public async Task RestoreRequirement(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            {
                var existing = await context.Requirements.FindAsync(id); //database read
                var existingUnmodified = _mapper.Map<DTOModels.Requirement>(existing);
                if (existing == null) throw new NotFoundException();

                existing.IsDeleted = false;
                // Update marks the whole entity as modified, so every column is written, not only
                // IsDeleted.
                context.Requirements.Update(existing);
                // The audit entry is written before the save that persists the restore.
                await _auditControlChangeRepository.LogEntityChange<DTOModels.Requirement>(AuditChangeTypeEnum.Restore, existing, existingUnmodified);
                await context.SaveChangesAsync(); //database write

                return;
            }
        }

        /// <summary>
        /// Returns a single requirement with its owners, standards, citations and creator and
        /// modifier names. FindAsync does not filter on IsDeleted, so soft-deleted requirements are
        /// returned too.
        /// </summary>
        public async Task<Domain.Requirement> GetRequirement(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            {
                var existing = await context.Requirements.FindAsync(id);
                if (existing == null) throw new NotFoundException();

                var returnObj = _mapper.Map<Domain.Requirement>(existing);
                // Here primary owners come first, because of the descending sort on IsPrimary, and
                // then owners are sorted by display name. Owners without a permission row are left
                // out by the inner join.
                var owners = context.RequirementOwners.Join(context.ApplicationPermissions,
                        requirementOwner => requirementOwner.UserId,
                        applicationPermission => applicationPermission.UserId,
                        (requirementOwner, applicationPermission) => new
                            { requirementOwner, applicationPermission })
                    .Where(output => output.requirementOwner.RequirementId == returnObj.ID)
                    .Select(output => new
                        Owner
                        {
                            DisplayName = output.applicationPermission.DisplayName,
                            Email = output.applicationPermission.Email,
                            UserID = output.applicationPermission.UserId,
                            IsPrimary = output.requirementOwner.IsPrimary
                        })
                    .OrderByDescending(x => x.IsPrimary)
                    .ThenBy(x => x.DisplayName).ToList();

                returnObj.Owners = owners;

                var standards = new List<Domain.Standard>();
                // Each standard link triggers one GetStandard call, awaited one after another. The
                // same pattern applies to citations below.
                foreach (var requirementStandard in await context.RequirementStandards.Where(x => x.RequirementId == id).ToListAsync())
                    standards.Add(await _defaultRepository.GetStandard(requirementStandard.StandardId));
                returnObj.Standards = standards;

                var citations = new List<Domain.Citation>();
                foreach (var requirementCitation in await context.RequirementCitations.Where(x => x.RequirementId == id).ToListAsync())
                    citations.Add(await _citationRepository.GetCitation(requirementCitation.CitationId));
                returnObj.Citations = citations;

                // The full permission table is loaded only to resolve the two user names.
                SetUserBaseMetaData(returnObj, context.ApplicationPermissions.ToList()); //database read

                return returnObj;
            }
        }

        /// <summary>
        /// Replaces name, identifier and description, reconciles owners, standards, citations and the parent
        /// component, then audits and notifies. Everything runs in one transaction that is
        /// committed at the end.
        /// </summary>
        public async Task UpdateRequirement(UpdateRequirement updated)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            {
                var transaction = await context.Database.BeginTransactionAsync();
                try
                {
                    var existing = await context.Requirements.Include(requirement => requirement.RequirementOwners)
                        .FirstOrDefaultAsync(requirement => requirement.Id == updated.ID); //database reads
                    // The mapped copy is taken before any field changes and serves as the "before"
                    // state for every audit entry in this method.
                    var existingUnmodified = _mapper.Map<DTOModels.Requirement>(existing);

                    if (existing.IsNull()) throw new NotFoundException();

                    existing.LastModifiedById = await _identityService.GetMyUserID();
                    existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                    // Name, identifier and description are overwritten without any check here,
                    // including whether the identifier is unique within the period.
                    existing.Name = updated.Name;
                    existing.Identifier = updated.Identifier;
                    existing.Description = updated.Description;

                    // An existing owner is kept only if its UserId appears in the request.
                    // Example: existing {A, B} and request {B, C} give usersToDelete {A}.
                    var usersToDelete = existing.RequirementOwners?.Where(existingOwner =>
                        !updated.Owners.Any(updatedOwner =>
                            updatedOwner.UserID.Equals(existingOwner.UserId))).ToList();

                    // This reads the owners to be removed, with their user and requirement, for
                    // the audit entry below.
                    var removedOwnerIds = usersToDelete.Select(x => x.UserId).ToList();
                    IEnumerable<DTOModels.RequirementOwner> ownersWithMetaData = await context.RequirementOwners.Include(o => o.User).Include(o => o.Requirement).Where(requirement => requirement.RequirementId == updated.ID && removedOwnerIds.Contains(requirement.UserId)).ToListAsync(); //database read

                    //Remove existing Owners
                    context.RequirementOwners.RemoveRange(usersToDelete);

                    //Add missing Owners and set the primary flags of the others
                    foreach (var updatedOwner in updated.Owners)
                        if (existing.RequirementOwners.All(existingOwner => !existingOwner.UserId.Equals(updatedOwner.UserID)))
                            context.RequirementOwners.Add(new RequirementOwner { RequirementId = updated.ID, UserId = updatedOwner.UserID, IsPrimary = updatedOwner.IsPrimary });
                        else
                            existing.RequirementOwners.First(existingOwner => existingOwner.UserId.Equals(updatedOwner.UserID)).IsPrimary = updatedOwner.IsPrimary;

                    var existingStandards =
                        await context.RequirementStandards.Where(x => x.RequirementId == updated.ID).ToListAsync();
                    // These are standards in the request that the requirement is not yet linked
                    // to. They are added here and audited below.
                    var standardsToAdd = updated.Standards.Where(updateStandardReference => !existingStandards.Any(existingStandard => existingStandard.StandardId.Equals(updateStandardReference.ID))).ToList();
                    // Links whose StandardId is absent from the request are removed. Together with
                    // standardsToAdd, this makes the linked set equal to the request's set.
                    var standardsToDelete = existingStandards.Where(existingStandard =>
                        !updated.Standards.Any(updatedStandard =>
                            updatedStandard.ID.Equals(existingStandard.StandardId))).ToList();
                    context.RequirementStandards.RemoveRange(standardsToDelete);
                    context.RequirementStandards.AddRange(standardsToAdd.Select(standard => new RequirementStandard { RequirementId = updated.ID, StandardId = standard.ID }));

                    var existingCitations =
                        await context.RequirementCitations.Where(x => x.RequirementId == updated.ID).ToListAsync();
                    // The request's citations go through BatchCreateCitations first. Only returned
                    // citations whose ID is not already linked become new links.
                    var citationsToAdd = (await _citationRepository.BatchCreateCitations(updated.Citations)).Where(citation => !existingCitations.Any(existingCitation => existingCitation.CitationId.Equals(citation.ID))).ToList();
                    // Removal compares the request's own citation IDs, not the IDs returned above,
                    // against the existing links.
                    var citationsToDelete = existingCitations.Where(existingCitation =>
                            !updated.Citations.Any(updatedCitation =>
                                updatedCitation.ID.Equals(existingCitation.CitationId))).Select(x => x.CitationId)
                        .ToList();
                    // Loaded before removal so the Delete audit entries below carry citation
                    // details.
                    var citationsWithMetaDataToRemove = await _citationRepository.GetCitations(citationsToDelete);
                    context.RequirementCitations.RemoveRange(existingCitations.Where(existingCitation => citationsToDelete.Contains(existingCitation.CitationId)));
                    context.RequirementCitations.AddRange(citationsToAdd.Select(citation => new RequirementCitation { RequirementId = updated.ID, CitationId = citation.ID }));

                    var existingRelationships =
                        await context.ItemRelationships.Where(x => x.TargetId == updated.ID).ToListAsync();

                    // Picks the requirement's Parent link, which has the component as source, from
                    // the relationships targeting it.
                    var relationshipWithChanges = existingRelationships.FirstOrDefault(itemRelationship =>
                        itemRelationship.TargetId == existing.Id &&
                        itemRelationship.RelationshipType ==
                        ItemRelationshipTypeEnum.Parent.EnumToString());

                    //Verify parent is not changing
                    if (relationshipWithChanges.SourceId != updated.ComponentID)
                    {
                        context.ItemRelationships.Remove(relationshipWithChanges);
                        var newRelationshipToAdd = new DTOModels.ItemRelationship
                        {
                            Id = Guid.NewGuid(),
                            SourceId = updated.ComponentID,
                            SourceType = ItemTypeEnum.Component.EnumToString(),
                            TargetId = updated.ID,
                            TargetType = ItemTypeEnum.Requirement.EnumToString(),
                            RelationshipType = ItemRelationshipTypeEnum.Parent.EnumToString()
                        };

                        await context.ItemRelationships.AddAsync(newRelationshipToAdd);
                        // This is the component named by the new relationship. Its name is copied
                        // as the "unmodified" side of the Delete audit entry.
                        var componentExisting = await context.Components.FirstOrDefaultAsync(component =>
                            component.Id == newRelationshipToAdd.SourceId);
                        var componentExistingUnmodified = new DTOModels.Component
                        {
                            Name = componentExisting.Name
                        };


                        //Log control change in cases where parent is changed
                        await _auditControlChangeRepository.BatchLogChildEntityChanges(
                            new List<DTOModels.ItemRelationship> {newRelationshipToAdd},
                            AuditChangeTypeEnum.Create);

                        // Logs removal of the old parent link, with the component details passed
                        // along as extra context.
                        await _auditControlChangeRepository.BatchLogChildEntityChanges(
                            new List<DTOModels.ItemRelationship> {relationshipWithChanges},
                            AuditChangeTypeEnum.Delete, true, true, componentExisting, componentExistingUnmodified);
                    }


                    // The removals and the new relationship are saved before the audit entries below.
                    await context.SaveChangesAsync(); //database write

                    //Log standards in cases where new standards are being added
                    await _auditControlChangeRepository.BatchLogChildEntityChanges(
                        standardsToAdd.Cast<object>().ToList(), AuditChangeTypeEnum.Create, true, true, existing,
                        existingUnmodified);

                    //Log control change in cases where new citation has been added to the graph
                    await _auditControlChangeRepository.BatchLogChildEntityChanges(citationsToAdd.ToList(), AuditChangeTypeEnum.Create, true, true, existing,
                        existingUnmodified);

                    //Log control change in cases where citation has been removed from the graph
                    await _auditControlChangeRepository.BatchLogChildEntityChanges(citationsWithMetaDataToRemove.ToList(), AuditChangeTypeEnum.Delete, true, true, existing,
                        existingUnmodified);

                    // Uses the owner rows read before removal, including their User and
                    // Requirement, so the audit still has their details.
                    await _auditControlChangeRepository.BatchLogChildEntityChanges(ownersWithMetaData.ToList(), AuditChangeTypeEnum.Delete, true, true, existing, existingUnmodified);

                    //Notification
                    var usersToNotify = existing.RequirementOwners.Select(x => x.UserId).ToList();

                    await _notificationRepository.CreateUserNotification(usersToNotify, existing,
                        NotificationTypeEnum.Requirement, NotificationTriggerConditionEnum.Item_Updated);

                    await _auditControlChangeRepository.LogEntityChange<DTOModels.Requirement>(AuditChangeTypeEnum.Update, existing, existingUnmodified);

                    // Every write above, owners, standards, citations and parent link, becomes
                    // permanent only here. An earlier exception leaves the transaction to be
                    // rolled back on disposal.
                    await transaction.CommitAsync();
                }
                finally
                {
                    if (transaction != null)
                        await transaction.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Lists the non-deleted requirements of a period as ID and name pairs, sorted by name. A
        /// null search string returns all of them. Otherwise the match is a LIKE substring match,
        /// so % and _ inside the search string act as wildcards.
        /// </summary>
        public async Task<IEnumerable<Domain.AdminContentSearch.ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString)
        {
            await using (var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString()))
            {
                // Dapper binds the anonymous properties by name. evaluationPeriodID fills
                // @EvaluationPeriodID because SQL Server parameter names are case-insensitive.
                var parameters = new {name = searchString, evaluationPeriodID = evaluationPeriodID};

                IEnumerable<Domain.AdminContentSearch.ListItem> output = await connection.QueryAsync<Domain.AdminContentSearch.ListItem>(
                    @"
                select r.ID as ItemID, r.Name 
                from Requirement r
                where (@name IS NULL OR r.Name like '%' + @name + '%')
	                and r.EvaluationPeriodID = @EvaluationPeriodID
                    and r.IsDeleted = 0
                order by r.Name asc
             ", param: parameters, commandType: System.Data.CommandType.Text);

                return output;
            }
        }

        /// <summary>
        /// Returns the item together with its parent components and the responses related to it, as
        /// one row per item with its owners. Each branch inner-joins ApplicationPermission on the
        /// owner's UserID, so only items with at least one owner that has a permission row appear.
        /// UNION also removes exact duplicate rows.
        /// </summary>
        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using (var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString()))
            {
                var parameters = new {itemID = itemID};

                IEnumerable<DTOModels.RelatedItemRow> dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(
                    @"
                select c.ID, 'Component' as TypeLabel, 'Component' as Type, c.Name, c.Description, co.UserID as OwnerID, co.IsPrimary, ap.DisplayName, ap.Email, c.LastModifiedDate as LastActivityDateTime
                from Component c
					left join ComponentOwner co on c.ID = co.ComponentID
					join ApplicationPermission ap on co.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.SourceID = c.ID and ir.RelationshipType = 'Parent'
                where ir.TargetID = @itemID
	                and c.IsDeleted = 0 

                union

                select r.ID, 'Requirement' as TypeLabel, 'Requirement' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                from Requirement r
					left join RequirementOwner ro on r.ID = ro.RequirementID
					join ApplicationPermission ap on ro.UserID = ap.UserId
                where r.ID = @itemID
                    and r.IsDeleted = 0

                union

                select r.ID, 'Response' as TypeLabel, 'Response' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                From Response r
	                left Join ResponseOwner ro on r.ID = ro.ResponseID
					join ApplicationPermission ap on ro.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.SourceID = r.ID and ir.RelationshipType = 'Related'
                where ir.TargetID = @itemID
	                and r.IsDeleted = 0 
             ", param: parameters, commandType: System.Data.CommandType.Text);

                IEnumerable<Domain.AdminContentSearch.RelatedItemRow> fullSet = ResolveDomainResult(dtoResult);

                //Filtering
                fullSet = fullSet.Where(f => f.Owners.Any(o => (primaryOwnerID == null || (primaryOwnerID != null && o.UserID == primaryOwnerID && o.IsPrimary == true)))
                                            && f.Owners.Any(o => (ownerID == null || (ownerID != null && o.UserID == ownerID && o.IsPrimary == false))));
                return fullSet.ToList();
            }
        }

        /// <summary>
        /// Same row shape and owner filters as the related-items search, but covering every
        /// non-deleted requirement in the period. Requirements with no owner row that has a
        /// permission row are excluded by the inner join.
        /// </summary>
        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using (var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString()))
            {
                var parameters = new {evaluationPeriodID = evaluationPeriodID};

                IEnumerable<DTOModels.RelatedItemRow> dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(
                    @"
                select r.ID, 'Requirement' as TypeLabel, 'Requirement' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                from Requirement r
					left join RequirementOwner ro on r.ID = ro.RequirementID
					join ApplicationPermission ap on ro.UserID = ap.UserId
                where EvaluationPeriodID = @evaluationPeriodID
                    and r.IsDeleted = 0
             ", param: parameters, commandType: System.Data.CommandType.Text);

                IEnumerable<Domain.AdminContentSearch.RelatedItemRow> fullSet = ResolveDomainResult(dtoResult);

                //Filtering
                fullSet = fullSet.Where(f => f.Owners.Any(o => (primaryOwnerID == null || (primaryOwnerID != null && o.UserID == primaryOwnerID && o.IsPrimary == true)))
                                             && f.Owners.Any(o => (ownerID == null || (ownerID != null && o.UserID == ownerID && o.IsPrimary == false))));
                return fullSet.ToList();
            }
        }

        /// <summary>
        /// Returns the lowest counter value whose formatted identifier is not used by a non-deleted
        /// requirement in the period. The comparison ignores case. Example: if values 1 and 2 are
        /// taken, 3 is returned. If only 2 is taken, 1 is returned, so gaps are filled first.
        /// </summary>
        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            {
                var foundIdentifiers = context.Requirements
                    .Where(r => r.EvaluationPeriodId == evaluationPeriodID && r.IsDeleted == false)
                    .Select(r => r.Identifier).ToList();
                // The value is only computed here, not reserved. Two callers can receive the same
                // identifier.
                int identifierCounter = 1;

                while (true)
                {
                    var nextIdentifier = string.Format(_config["IdentifierPrefix:Requirement"], identifierCounter.ToString());
                    if (foundIdentifiers.Any(x => x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        identifierCounter++;
                        continue;
                    }

                    return nextIdentifier;
                }
            }
        }

        /// <summary>
        /// Checks the candidate and advances the shared counter until a free identifier is found,
        /// then records it as taken. Example: taken {f(1), f(3)}. The first call moves from 1 to 2,
        /// which is free, so it returns f(2). The next call starts again at f(1), which is taken,
        /// and moves to 3, which is taken, then to 4, so it returns f(4).
        /// </summary>
        private string ResolveIdentifierForBatchAdd(List<string> foundIdentifiers, string nextIdentifier, ref int identifierCounter)
        {
            while (true)
            {
                if (foundIdentifiers.Any(x => x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // The counter is passed by reference, so the caller's next call continues from
                    // the last value tried instead of starting again at 1.
                    identifierCounter = identifierCounter + 1;
                    nextIdentifier = string.Format(_config["IdentifierPrefix:Requirement"], identifierCounter.ToString());
                    continue;
                }

                foundIdentifiers.Add(nextIdentifier);
                return nextIdentifier;
            }
        }

        /// <summary>
        /// Lists the non-deleted requirements of a period. When isTrimmed is true, only the mapped
        /// fields are returned, with no owners and no user names. Otherwise one owner query runs
        /// per requirement, and non-primary owners are listed first.
        /// </summary>
        public async Task<IEnumerable<Domain.Requirement>> GetAllRequirements(Guid evaluationPeriodID, bool isTrimmed = false)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            {
                var existingRequirements = context.Requirements.Where(r => r.EvaluationPeriodId == evaluationPeriodID && r.IsDeleted == false).ToList();
                var existingAppPermissions = context.ApplicationPermissions.ToList();
                var returnval = new List<Domain.Requirement>();

                existingRequirements.ForEach(item =>
                {
                    var returnObj = _mapper.Map<Domain.Requirement>(item);
                    if (!isTrimmed)
                    {
                        var owners = context.RequirementOwners.Join(context.ApplicationPermissions,
                                requirementOwner => requirementOwner.UserId,
                                applicationPermission => applicationPermission.UserId,
                                (requirementOwner, applicationPermission) => new {requirementOwner, applicationPermission})
                            .Where(output => output.requirementOwner.RequirementId == returnObj.ID)
                            .Select(output => new Owner
                            {
                                DisplayName = output.applicationPermission.DisplayName,
                                Email = output.applicationPermission.Email,
                                UserID = output.applicationPermission.UserId,
                                IsPrimary = output.requirementOwner.IsPrimary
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
        }

        /// <summary>
        /// Collects the owners across all non-deleted requirements in a period. requirementIds
        /// stays a query and is composed into the owner query as a subquery. Distinct removes exact
        /// repeats only, so a user who is primary on one requirement and non-primary on another
        /// appears twice.
        /// </summary>
        public async Task<List<Owner>> GetAllRequirementOwners(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            {
                var requirementIds = context.Requirements.Where(c => c.EvaluationPeriodId == evaluationPeriodID && c.IsDeleted == false).Select(output => output.Id);

                var owners = context.RequirementOwners.Join(context.ApplicationPermissions,
                        requirementOwner => requirementOwner.UserId,
                        applicationPermission => applicationPermission.UserId,
                        (requirementOwner, applicationPermission) => new { requirementOwner, applicationPermission })
                    .Where(output => requirementIds.Contains(output.requirementOwner.RequirementId))
                    .Select(output => new Owner
                    {
                        DisplayName = output.applicationPermission.DisplayName,
                        Email = output.applicationPermission.Email,
                        UserID = output.applicationPermission.UserId,
                        IsPrimary = output.requirementOwner.IsPrimary
                    })
                    .Distinct()
                    .OrderBy(x => x.IsPrimary)
                    .ThenBy(x => x.DisplayName).ToList();

                return owners;
            }
        }

        /// <summary>
        /// Delegates to the base repository with the Requirement item type.
        /// </summary>
        public async Task<bool> HasRelatedItems(Guid id)
        {
            //Check related items
            return await _baseRepository.HasRelatedItems(id,ItemTypeEnum.Requirement);            
        }

        /// <summary>
        /// Returns each requirement in the period that has a relationship from one of the requested
        /// components, with its standards and relationships attached. A requirement reached through
        /// several requested components is returned once, in the order first reached.
        /// </summary>
        public async Task<IEnumerable<Domain.Requirement>> GetAllRequirementsByComponents(GetAllRequirementsByComponents getAllRequirementsByComponents)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            {
                IEnumerable<DTOModels.Requirement> existingRequirements = context.Requirements.Where(c => c.EvaluationPeriodId == getAllRequirementsByComponents.EvaluationPeriodID && c.IsDeleted == false).ToList();
                IEnumerable<DTOModels.Component> existingComponents = context.Components.Where(c => c.EvaluationPeriodId == getAllRequirementsByComponents.EvaluationPeriodID && c.IsDeleted == false).ToList();
                // The in-memory requirement IDs become a list parameter for the query. Only
                // relationships that target a requirement of this period are loaded.
                IEnumerable<DTOModels.ItemRelationship> existingItemRelationships = context.ItemRelationships.Where(c => existingRequirements.Select(requirement => requirement.Id).Contains(c.TargetId)).ToList();

                List<Domain.Requirement> returnval = new List<Domain.Requirement>();

                // Requested component IDs that do not belong to a non-deleted component of the
                // period are ignored.
                var filteredComponentsIDs = from c in existingComponents
                    where getAllRequirementsByComponents.ComponentIDs.Any(fcid => fcid.Equals(c.Id))
                    select c.Id;

                var relatedStandardIDsInRequirementScope = getAllRequirementsByComponents.StandardIDs.Select(standardID => standardID);
                foreach (Guid filteredComponentID in filteredComponentsIDs)
                {
                    // This match does not check RelationshipType. Any component-to-requirement
                    // relationship from this component counts.
                    List<DTOModels.ItemRelationship> relatedRequirementItemRelationships = await context.ItemRelationships
                        .Where(i => i.SourceType == ItemTypeEnum.Component.EnumToString() && i.SourceId == filteredComponentID && i.TargetType == ItemTypeEnum.Requirement.EnumToString()).ToListAsync();

                    foreach (DTOModels.Requirement requirement in existingRequirements)
                    {
                        var isRelatedRequiremntItemRelationship =
                            relatedRequirementItemRelationships.Any(itemRelationship =>
                                itemRelationship.TargetId == requirement.Id);
                        if (!isRelatedRequiremntItemRelationship) continue;

                        var relatedStandardIDs = from requirementStandard in context.RequirementStandards
                            where requirementStandard.RequirementId == requirement.Id
                            select requirementStandard.StandardId;
                        // Standards linked to the requirement are included only when they are not
                        // deleted.
                        IEnumerable<DTOModels.Standard> standardsToAdd = context.Standards.Where(x =>  x.IsDeleted == false && relatedStandardIDs.Contains(x.Id)).ToList();

                        var relationshipsToAdd = existingItemRelationships.Where(x => x.TargetId == requirement.Id).ToList();

                        // This is the intersection of the requirement's linked standard IDs with
                        // the StandardIDs in the request. It is deferred and runs when ToList is
                        // called below.
                        var relatedStandardIDsInComponentScope = relatedStandardIDs.Where(relatedStandardID =>
                            relatedStandardIDsInRequirementScope.Any(componentRelatedStandardID =>
                                componentRelatedStandardID.Equals(relatedStandardID)));

                        Domain.Requirement returnObj = _mapper.Map<Domain.Requirement>(requirement);
                        returnObj.Standards = _mapper.Map<List<Domain.Standard>>(standardsToAdd.ToList());
                        returnObj.Relationships =
                            _mapper.Map<List<Domain.Export.ExportItemRelationship>>(relationshipsToAdd.ToList());
                        // Lists the source IDs of every component relationship targeting the
                        // requirement, not only the components that were requested.
                        returnObj.RelatedComponentIDs = relationshipsToAdd
                            .Where(x => x.SourceType == ItemTypeEnum.Component.EnumToString()).Select(x => x.SourceId).ToList();
                        // Unlike Standards above, this list keeps the IDs of deleted standards as
                        // well.
                        returnObj.RelatedStandardIDsInRequirementScope = context.RequirementStandards
                            .Where(x => x.RequirementId == requirement.Id).Select(x => x.StandardId).ToList();
                        returnObj.RelatedStandardIDsInComponentScope = relatedStandardIDsInComponentScope.ToList();


                        // The object is built before this check, so a repeat encounter does the
                        // mapping work and then discards the result.
                        bool isCurrentRequirement = returnval.Any(i => i.ID.Equals(returnObj.ID));
                        if (!isCurrentRequirement) returnval.Add(returnObj);
                    }
                }

                return returnval;
            }
        }
    }
}
