/*
 * Reads and writes Response records together with their owner rows and relationship links. Entity
 * Framework contexts handle create, update, delete and lookups, and Dapper SQL handles admin
 * content search. Each public method opens its own context or connection, so no database state is
 * shared between calls. Multi-table writes run in one transaction. Notifications and audit entries
 * follow the commit, except in batch creation, where notifications go out inside the loop. Domain
 * objects are mapped from stored rows, then filled with owners, display names and related items by
 * extra queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Dapper;
using Domain = GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain;
using Microsoft.Extensions.Configuration;
using DTOModels = GALBERIX.ISQM.Data.DTOModels;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Core.Extensions;
using Microsoft.EntityFrameworkCore;
using GALBERIX.ISQM.Core.Exceptions;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Every method builds its own ApplicationContext or SqlConnection from the connection string
    /// service and disposes it before returning, so an instance holds only the injected services
    /// and no per-call data.
    /// </summary>
    public class ResponseRepository : IResponseRepository
    {
        /// <summary>
        /// Source of the connection string for each context or SqlConnection opened per call.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IValidationService _validationService;
        /// <summary>
        /// Supplies the value under the key IdentifierPrefix:Response. It is used as a composite
        /// format string whose argument 0 is a numeric counter when identifiers are generated.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        /// <summary>
        /// Supplies related risks, requirements and findings to GetResponse and answers
        /// HasRelatedItems.
        /// </summary>
        private readonly IBaseRepository _baseRepository;
        /// <summary>
        /// Receives owner notifications after creates, updates and deletes.
        /// </summary>
        private readonly INotificationRepository _notificationRepository;

        public ResponseRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService, IValidationService validationService, IConfiguration config,
            IAuditControlChangeRepository auditControlChangeRepository,
            IBaseRepository baseRepository, INotificationRepository notificationRepository)
        {
            // Only stores the injected services; nothing touches the database until a method runs.
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _validationService = validationService;
            _config = config;
            _auditControlChangeRepository = auditControlChangeRepository;
            _baseRepository = baseRepository;
            _notificationRepository = notificationRepository;
        }

        /// <summary>
        /// Collapses flat SQL rows, one per item and owner pair, into one item per ID. The
        /// non-owner fields come from the first row of each group. Example: rows (A, owner X), (A,
        /// owner Y), (B, owner Z) give item A with owners X and Y, and item B with owner Z.
        /// </summary>
        private IEnumerable<Domain.AdminContentSearch.RelatedItemRow> ResolveDomainResult(IEnumerable<DTOModels.RelatedItemRow> dtoResult)
        {
            var domainResult = dtoResult.GroupBy(x => x.ID).Select(x => _mapper.Map<Domain.AdminContentSearch.RelatedItemRow>(x.First())).ToList();
            foreach (var item in domainResult)
            {
                // Owners are gathered from every row with the item's ID, not only the first row
                // mapped above. The query stays deferred, so it is re-evaluated over dtoResult
                // each time Owners is enumerated.
                var owners = (from o in dtoResult
                              where o.ID == item.ID
                              select new Domain.Owner
                              {
                                  UserID = o.OwnerID,
                                  IsPrimary = o.IsPrimary,
                                  DisplayName = o.DisplayName,
                                  Email = o.Email
                              }).OrderBy(x => x.DisplayName);

                item.Owners = owners;
            }

            // Items are ordered by type label, then by name, so results group by kind (Finding,
            // Requirement, Response, Risk) in alphabetical label order.
            var sortedList = domainResult.OrderBy(x => x.TypeLabel).ThenBy(x => x.Name);

            return sortedList;
        }


        /// <summary>
        /// Resolves creator and last modifier names from a permission list the caller has already
        /// loaded, so no query runs here. A user ID with no permission row shows as Unknown.
        /// </summary>
        private void SetUserBaseMetaData(Domain.Response returnObj, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            var createdBy = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.CreatedById);

            returnObj.CreatedByDisplayName = createdBy?.DisplayName ?? "Unknown";

            var lastModifiedBy = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.LastModifiedById);

            returnObj.LastModifiedByDisplayName = lastModifiedBy?.DisplayName ?? "Unknown";
        }

        /// <summary>
        /// Get a response with related risks & related requirements
        /// </summary>
        /// <param name="id">The response ID</param>
        /// <returns><see cref="GALBERIX.ISQM.Domain.Response"/>The response</returns>
        public async Task<Domain.Response> GetResponse(Guid id)
        {
            // Starts as an empty Response, so an unknown ID returns a blank object, not null.
            var returnval = new Domain.Response();
            await using var context = new ApplicationContext(_connectionStringService);
            // No IsDeleted filter here, so a soft-deleted response can still be fetched by its ID.
            var response = await context.Responses.Include(x => x.ResponseOwners).Where(response => response.Id == id).FirstOrDefaultAsync();

            if (response != null)
            {
                returnval = _mapper.Map<DTOModels.Response, Domain.Response>(response);
                // The join with ApplicationPermissions runs in the database, so owners without a
                // permission row are dropped. Ordering on IsPrimary puts false before true:
                // non-primary owners come first, each group sorted by display name.
                var selectedOwners = context.ResponseOwners.Join(context.ApplicationPermissions, responseOwner => responseOwner.UserId, applicationPermission => applicationPermission.UserId,
                        (responseOwner, applicationPermission) => new { responseOwner, applicationPermission }).Where(output => output.responseOwner.ResponseId == returnval.ID)
                        .Select(output => new Domain.Owner
                        {
                            DisplayName = output.applicationPermission.DisplayName,
                            Email = output.applicationPermission.Email,
                            UserID = output.applicationPermission.UserId,
                            IsPrimary = output.responseOwner.IsPrimary
                        }).OrderBy(x => x.IsPrimary).ThenBy(x => x.DisplayName).ToList();
                returnval.Owners = selectedOwners;

                // Every permission row is loaded to resolve the creator and modifier names in
                // memory.
                var existingAppPermissions = context.ApplicationPermissions.ToList();
                SetUserBaseMetaData(returnval, existingAppPermissions);

                // Only Related links are read. The three lookups are awaited one after another,
                // not in parallel.
                var relatedRisks = await _baseRepository.GetRelatedRisksForID(returnval.ID, ItemRelationshipTypeEnum.Related);
                returnval.RelatedRisks = relatedRisks;

                var relatedRequirements = await _baseRepository.GetRelatedRequirementsForID(returnval.ID, ItemRelationshipTypeEnum.Related);
                returnval.RelatedRequirements = relatedRequirements;

                var relatedFindings = await _baseRepository.GetRelatedFindingsForID(returnval.ID, ItemRelationshipTypeEnum.Related);
                returnval.RelatedFindings = relatedFindings;
            }

            return returnval;
        }

        public async Task UpdateResponse(Domain.Update.UpdateResponse updated)
        {
            // One context and one transaction cover all three SaveChanges calls below. If an
            // exception escapes before the commit, disposing the transaction discards the field,
            // owner and link changes together.
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            // Used below as LastModifiedById.
            var myUserID = await _identityService.GetMyUserID();

            DTOModels.Response existing = await context.Responses.Include(response => response.ResponseOwners).Where(response => response.Id == updated.ID).FirstOrDefaultAsync();
            // An unknown ID stops the update before anything is changed.
            if (existing.IsNull())
                throw new NotFoundException();

            // Mapped before any field is changed, then passed to the audit log as the prior state.
            DTOModels.Response existingUnmodified = _mapper.Map<DTOModels.Response>(existing);
            // Compares the primary owner's user ID before and after the update. First throws
            // InvalidOperationException when either the update or the stored owners has no
            // primary, which aborts before any save.
            var isExistingPrimaryOwnerUpdated = updated.Owners.First(x => x.IsPrimary == true).UserID != existing.ResponseOwners.First(x => x.IsPrimary == true).UserId;

            // update existing
            existing.Name = updated.Name;
            existing.Description = updated.Description;
            existing.ResponseType = (int)updated.ResponseType;
            existing.ResponseDetails = updated.ResponseDetails;
            existing.ExternalDocumentReference = updated.ExternalDocumentReference;
            existing.Identifier = updated.Identifier;
            existing.IsSpecificResponse = updated.IsSpecificResponse;
            existing.ImplementationDate = updated.ImplementationDate;
            existing.ImplementationReason = updated.ImplementationReason;
            existing.DeactivationDate = updated.DeactivationDate;
            existing.DeactivationReason = updated.DeactivationReason;
            existing.InformationProducedBySystem = updated.InformationProducedBySystem;
            existing.InformationSystem = updated.InformationSystem;
            existing.Frequency = updated.Frequency;
            existing.AutomationType = (int?)updated.AutomationType;
            existing.PreventionType = (int?)updated.PreventionType;
            existing.LastModifiedById = myUserID;
            // Stored in UTC.
            existing.LastModifiedDate = DateTime.Now.ToUniversalTime();

            // First save writes only the scalar field changes. Owner and link changes follow in
            // the same transaction.
            await context.SaveChangesAsync();

            // owners
            context.ResponseOwners.RemoveRange(existing.ResponseOwners.Where(existingOwner => !updated.Owners.Any(updatedOwner => existingOwner.UserId.Equals(updatedOwner.UserID))));
            // Stored owners absent from the update were marked for removal just above. This
            // collects the reverse set, update owners not yet stored, and inserts them with their
            // requested IsPrimary flag. Matching is by user ID only.
            List<Domain.Owner> orphanedOwners = updated.Owners.Where(updatedOwner => !existing.ResponseOwners.Any(existingOwner => existingOwner.UserId.Equals(updatedOwner.UserID))).ToList();
            foreach (Domain.Owner newOwner in orphanedOwners)
            {
                context.ResponseOwners.Add(new DTOModels.ResponseOwner
                {
                    ResponseId = existing.Id,
                    UserId = newOwner.UserID,
                    IsPrimary = newOwner.IsPrimary
                });
            }

            // Update isPrimary flag on existing owners
            if (isExistingPrimaryOwnerUpdated)
            {
                // Try to find previous primary owner in list of updated owners
                var previousPrimaryOwners = (from ro in existing.ResponseOwners
                                             join o in updated.Owners on ro.UserId equals o.UserID into res
                                             from o in res.DefaultIfEmpty()
                                             where ro.IsPrimary == true
                                             select new { ResponseOwners = ro, RiskOwners = o, IsPrimary = o == null ? (bool?)null : o.IsPrimary }).ToList();

                // Each previously primary row takes IsPrimary from its matching update entry, or
                // false when the user was dropped, since the left join then yields null. Example:
                // stored A primary and B, update A non-primary, B primary and C. A becomes false
                // here, B becomes true below, and C was already added with its own flag.
                foreach (var owner in previousPrimaryOwners)
                {
                    owner.ResponseOwners.IsPrimary = owner.IsPrimary ?? false;
                }

                // Update isPrimary flag on existingOwners
                var updatedPrimaryOwners = (from ro in existing.ResponseOwners
                                            join o in updated.Owners on ro.UserId equals o.UserID
                                            where o.IsPrimary == true
                                            select new { ResponseOwners = ro }).ToList();

                // Sets true on each stored owner whose update entry is primary. Outside this
                // block, which runs only when the primary user changed, stored flags are left as
                // they are.
                foreach (var owner in updatedPrimaryOwners)
                {

                    owner.ResponseOwners.IsPrimary = true;
                }

            }

            // Second save writes the owner removals, additions and flag changes.
            await context.SaveChangesAsync();

            // A null RelatedRisks leaves the stored risk links untouched, while an empty list
            // removes all of them. The same rule applies to requirements below.
            if (!updated.RelatedRisks.IsNull())
            {
                // Only links with this response as source and a risk as target are considered.
                List<DTOModels.ItemRelationship> existingRelatedRisks = await context.ItemRelationships.Where(x => x.SourceId == updated.ID && x.SourceType == ItemTypeEnum.Response.EnumToString() && x.TargetType == ItemTypeEnum.Risk.EnumToString()).ToListAsync();
                context.ItemRelationships.RemoveRange(existingRelatedRisks.Where(existingRisk => !updated.RelatedRisks.Any(updatedRisk => updatedRisk.ItemID.Equals(existingRisk.TargetId))));

                // Update entries with no stored link get a new Related link. Matching is on target
                // ID alone.
                List<Domain.Update.UpdateRelatedItem> orphanedRelatedRisks = updated.RelatedRisks.Where(updatedRisk => !existingRelatedRisks.Any(existingRisk => existingRisk.TargetId.Equals(updatedRisk.ItemID))).ToList();
                foreach (Domain.Update.UpdateRelatedItem relatedRisk in orphanedRelatedRisks)
                {
                    context.ItemRelationships.Add(new DTOModels.ItemRelationship
                    {
                        Id = Guid.NewGuid(),
                        SourceId = existing.Id,
                        SourceType = ItemTypeEnum.Response.EnumToString(),
                        TargetId = relatedRisk.ItemID,
                        TargetType = ItemTypeEnum.Risk.EnumToString(),
                        RelationshipType = ItemRelationshipTypeEnum.Related.EnumToString()
                    });
                }
            }

            if (!updated.RelatedRequirements.IsNull())
            {
                // Same diff as for risks, restricted to requirement targets.
                List<DTOModels.ItemRelationship> existingRelatedRequirements = await context.ItemRelationships.Where(x => x.SourceId == updated.ID && x.SourceType == ItemTypeEnum.Response.EnumToString() && x.TargetType == ItemTypeEnum.Requirement.EnumToString()).ToListAsync();
                context.ItemRelationships.RemoveRange(existingRelatedRequirements.Where(existingRequirement => !updated.RelatedRequirements.Any(updatedRequirement => updatedRequirement.ItemID.Equals(existingRequirement.TargetId))));

                List<Domain.Update.UpdateRelatedItem> orphanedRelatedRequirements = updated.RelatedRequirements.Where(updatedRequirement => !existingRelatedRequirements.Any(existingRequirement => existingRequirement.TargetId.Equals(updatedRequirement.ItemID))).ToList();
                foreach (Domain.Update.UpdateRelatedItem relatedRequirement in orphanedRelatedRequirements)
                {
                    context.ItemRelationships.Add(new DTOModels.ItemRelationship
                    {
                        Id = Guid.NewGuid(),
                        SourceId = existing.Id,
                        SourceType = ItemTypeEnum.Response.EnumToString(),
                        TargetId = relatedRequirement.ItemID,
                        TargetType = ItemTypeEnum.Requirement.EnumToString(),
                        RelationshipType = ItemRelationshipTypeEnum.Related.EnumToString()
                    });
                }
            }

            // Third save writes the relationship changes, and the commit makes all three saves
            // permanent.
            await context.SaveChangesAsync();

            await transaction.CommitAsync();

            // Notification and audit run after the commit. If either throws, the caller sees the
            // exception even though the update itself stays saved.
            var usersToNotify = existing.ResponseOwners.Select(user => user.UserId).ToList();
            await _notificationRepository.CreateUserNotification(usersToNotify, existing, NotificationTypeEnum.Response, NotificationTriggerConditionEnum.Item_Updated);

            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Update, existing, existingUnmodified);
        }

        /// <summary>
        /// Get all the responses and related owner information for
        /// provided evaluation period ID
        /// </summary>
        /// <param name="evaluationPeriodID">The evaluation period Id</param>
        /// <param name="isTrimmed">Indicates whether we want key information or everything included</param>
        /// <returns>A collection of <see cref="GALBERIX.ISQM.Domain.Response"/>A list of responses</returns>
        public async Task<IEnumerable<Domain.Response>> GetAllResponses(Guid evaluationPeriodID, bool isTrimmed = false)
        {
            var returnval = new List<Domain.Response>();
            await using ApplicationContext context = new ApplicationContext(_connectionStringService);
            // Soft-deleted responses are excluded, and the rows are loaded in full before mapping.
            var responses = context.Responses
                .Where(r => r.EvaluationPeriodId == evaluationPeriodID && r.IsDeleted == false)
                .ToList();

            // One load of all permissions serves every response's creator and modifier names.
            var existingAppPermissions = context.ApplicationPermissions.ToList();

            responses.ForEach(item =>
            {
                var returnObj = _mapper.Map<DTOModels.Response, Domain.Response>(item);
                // When trimmed, owners and display names stay as mapped. This avoids one owner
                // query per response.
                if (!isTrimmed)
                {
                    // Runs one database query per response inside the ForEach, on the same open
                    // context. Non-primary owners sort first.
                    var selectedOwners = context.ResponseOwners.Join(context.ApplicationPermissions, responseOwner => responseOwner.UserId, applicationPermission => applicationPermission.UserId,
                   (responseOwner, applicationPermission) => new { responseOwner, applicationPermission }).Where(output => output.responseOwner.ResponseId == returnObj.ID)
                   .Select(output => new Domain.Owner
                   {
                       DisplayName = output.applicationPermission.DisplayName,
                       Email = output.applicationPermission.Email,
                       UserID = output.applicationPermission.UserId,
                       IsPrimary = output.responseOwner.IsPrimary
                   }).OrderBy(x => x.IsPrimary).ThenBy(x => x.DisplayName).ToList();
                    returnObj.Owners = selectedOwners;

                    SetUserBaseMetaData(returnObj, existingAppPermissions);
                }

                returnval.Add(returnObj);
            });

            return returnval;
        }

        /// <summary>
        /// Get a list of only the owners of the responses
        /// that exist for the provided evaluation period Id
        /// </summary>
        /// <param name="evaluationPeriodID">Evaluation Period ID</param>
        /// <returns>A List<see cref="GALBERIX.ISQM.Domain.Owner"/>List of owners</returns>
        public async Task<List<Domain.Owner>> GetAllResponseOwners(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            // Left as an IQueryable, so it becomes a subquery of the owner query below rather than
            // a separate round trip.
            var responseIds = context.Responses.Where(c => c.EvaluationPeriodId == evaluationPeriodID && c.IsDeleted == false).Select(output => output.Id);

            // Distinct applies to the projected columns. A user who is primary on one response and
            // non-primary on another therefore appears twice, once per IsPrimary value.
            // Non-primary entries sort first.
            var responseOwners = context.ResponseOwners.Join(context.ApplicationPermissions, responseOwner => responseOwner.UserId, applicationPermission => applicationPermission.UserId,
                    (responseOwner, applicationPermission) => new { responseOwner, applicationPermission }).Where(output => responseIds.Contains(output.responseOwner.ResponseId))
                    .Select(output => new Domain.Owner
                    {
                        DisplayName = output.applicationPermission.DisplayName,
                        Email = output.applicationPermission.Email,
                        UserID = output.applicationPermission.UserId,
                        IsPrimary = output.responseOwner.IsPrimary
                    }).Distinct().OrderBy(x => x.IsPrimary).ThenBy(x => x.DisplayName).ToList();

            return responseOwners;
        }


        public async Task<Domain.Response> CreateResponse(Domain.Create.NewResponse newResponse)
        {
            Domain.Response returnObj;
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            // Loaded before the insert and used after the commit for the creator and modifier
            // names.
            var existingAppPermissions = context.ApplicationPermissions.ToList();
            var myUserID = await _identityService.GetMyUserID();

            // Create a Response
            DTOModels.Response newDTO = _mapper.Map<DTOModels.Response>(newResponse);
            // A fresh key and the audit fields override whatever the mapping produced. Created and
            // modified times are set to the same instant.
            newDTO.Id = Guid.NewGuid();
            newDTO.CreatedById = myUserID;
            newDTO.LastModifiedById = myUserID;
            newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
            newDTO.CreatedDate = newDTO.LastModifiedDate;

            try
            {
                await context.Responses.AddAsync(newDTO);
                // The response row is saved first, so the owner and link rows added next are
                // written after the row they reference, all inside the transaction.
                await context.SaveChangesAsync();

                // Add owners 
                foreach (Domain.Create.NewOwner owner in newResponse.Owners)
                {
                    context.ResponseOwners.Add(new DTOModels.ResponseOwner
                    {
                        ResponseId = newDTO.Id,
                        UserId = owner.UserID,
                        IsPrimary = owner.IsPrimary
                    });
                }

                // Add related risks
                if (!newResponse.RelatedRisks.IsNull())
                {
                    // A null list adds no risk links. Each entry becomes a Related link with this
                    // response as source and the risk as target.
                    foreach (Domain.Create.NewRelatedItem newRelatedItem in newResponse.RelatedRisks)
                    {
                        context.ItemRelationships.Add(new DTOModels.ItemRelationship
                        {
                            Id = Guid.NewGuid(),
                            SourceId = newDTO.Id,
                            SourceType = ItemTypeEnum.Response.EnumToString(),
                            TargetId = newRelatedItem.ItemID,
                            TargetType = ItemTypeEnum.Risk.EnumToString(),
                            RelationshipType = ItemRelationshipTypeEnum.Related.EnumToString()
                        });
                    }
                }

                // Add related requirements
                if (!newResponse.RelatedRequirements.IsNull())
                {
                    // Same as for risks, with requirement targets.
                    foreach (Domain.Create.NewRelatedItem newRelatedItem in newResponse.RelatedRequirements)
                    {
                        context.ItemRelationships.Add(new DTOModels.ItemRelationship
                        {
                            Id = Guid.NewGuid(),
                            SourceId = newDTO.Id,
                            SourceType = ItemTypeEnum.Response.EnumToString(),
                            TargetId = newRelatedItem.ItemID,
                            TargetType = ItemTypeEnum.Requirement.EnumToString(),
                            RelationshipType = ItemRelationshipTypeEnum.Related.EnumToString()
                        });
                    }
                }

                // Second save writes the owners and links, then the commit makes both saves
                // permanent.
                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                // The exception is traced and the transaction rolled back before rethrowing, so
                // the caller sees the original exception and neither save remains.
                System.Diagnostics.Trace.WriteLine(ex);
                await transaction.RollbackAsync();
                throw;
            }

            // The result is built from the saved row plus the request's related items. A null
            // request list stays null on the result.
            returnObj = _mapper.Map<Domain.Response>(newDTO);
            returnObj.RelatedRisks = newResponse.RelatedRisks?.Select(newRelatedItem => new Domain.RelatedItem
            {
                ItemID = newRelatedItem.ItemID
            }).ToList();
            returnObj.RelatedRequirements = newResponse.RelatedRequirements?.Select(newRelatedItem => new Domain.RelatedItem
            {
                ItemID = newRelatedItem.ItemID
            });
            // Owners are read back joined with permission rows to get their names. An owner user
            // with no permission row is left out of the result and so gets no notification.
            var selectedOwners = context.ResponseOwners.Join(context.ApplicationPermissions, responseOwner => responseOwner.UserId, applicationPermission => applicationPermission.UserId,
                    (responseOwner, applicationPermission) => new { responseOwner, applicationPermission }).Where(output => output.responseOwner.ResponseId == returnObj.ID)
                    .Select(output => new Domain.Owner
                    {
                        DisplayName = output.applicationPermission.DisplayName,
                        Email = output.applicationPermission.Email,
                        UserID = output.applicationPermission.UserId,
                        IsPrimary = output.responseOwner.IsPrimary
                    }).OrderBy(x => x.IsPrimary).ThenBy(x => x.DisplayName).ToList();
            returnObj.Owners = selectedOwners;
            SetUserBaseMetaData(returnObj, existingAppPermissions);

            var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();
            // Notification and audit run after the commit, so a failure in either does not undo
            // the creation.
            await _notificationRepository.CreateUserNotification(usersToNotify, returnObj, NotificationTypeEnum.Response, NotificationTriggerConditionEnum.Item_Created);
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj);

            return returnObj;
        }

        /// <summary>
        /// Batch of responses to be created. On an error it will roll back all changes
        /// </summary>
        /// <param name="newResponses">A collection of  <see cref="Domain.Create.NewResponse"/>new responses</param>
        /// <returns>A collection of  <see cref="Domain.Response"/>responses</returns>
        public async Task<IEnumerable<Domain.Response>> BatchCreateResponses(IEnumerable<Domain.Create.NewResponse> newResponses)
        {
            // The whole batch shares one context and one transaction. Any exception rolls back
            // every response added so far, including those already written by the per-item
            // SaveChanges.
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var myUserID = await _identityService.GetMyUserID();

            var existingAppPermissions = context.ApplicationPermissions.ToList();
            var responses = new List<Domain.Response>();

            // Every item is taken to belong to the first item's evaluation period, and First
            // throws on an empty batch. This list includes soft-deleted responses and is used only
            // for matching by name.
            var existingResponses = await context.Responses
               .Where(response => response.EvaluationPeriodId == newResponses.First().EvaluationPeriodID)
               .ToListAsync();

            // Identifiers of non-deleted responses in that period. ResolveIdentifierForBatchAdd
            // appends each identifier it assigns, so later items in the batch skip it as well.
            List<string> foundIdentifiers = context.Responses.Where(response =>
                response.EvaluationPeriodId == newResponses.First().EvaluationPeriodID &&
                response.IsDeleted == false)
                .Select(r => r.Identifier).ToList();

            var identifierCounter = 1;
            // Counter starts at 1 and is formatted into the configured pattern as argument 0.
            var nextIdentifier = string.Format(_config["IdentifierPrefix:Response"], identifierCounter.ToString());

            try
            {
                foreach (Domain.Create.NewResponse newResponse in newResponses)
                {
                    // A name that exactly matches a stored response in the period is not created
                    // again. The match is case-sensitive and includes soft-deleted rows. The
                    // stored response is returned in its place, without owners or related items.
                    if (existingResponses.Any(existingResponse => existingResponse.Name.Equals(newResponse.Name)))
                    {
                        DTOModels.Response existingResponse = existingResponses.First(p => p.Name.Equals(newResponse.Name));
                        responses.Add(_mapper.Map<Domain.Response>(existingResponse));
                    }
                    else
                    {
                        // Create a Response
                        DTOModels.Response newDTO = _mapper.Map<DTOModels.Response>(newResponse);
                        newDTO.Id = Guid.NewGuid();
                        // The counter is passed by ref, so it keeps rising across the batch.
                        // Example: with counters 1 and 2 taken, the first new item gets 3. The
                        // next call starts again from the counter-1 string, finds it taken, and
                        // moves on to 4.
                        newDTO.Identifier = ResolveIdentifierForBatchAdd(foundIdentifiers, nextIdentifier, ref identifierCounter);
                        newDTO.CreatedById = myUserID;
                        newDTO.LastModifiedById = myUserID;
                        newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
                        newDTO.CreatedDate = newDTO.LastModifiedDate;
                        // Added without an immediate save. The SaveChanges below writes the
                        // response, its owners and its links in one call.
                        context.Responses.Add(newDTO);

                        // Add owners 
                        foreach (Domain.Create.NewOwner owner in newResponse.Owners)
                        {
                            context.ResponseOwners.Add(new DTOModels.ResponseOwner
                            {
                                ResponseId = newDTO.Id,
                                UserId = owner.UserID,
                                IsPrimary = owner.IsPrimary
                            });
                        }

                        // Add related risks
                        if (!newResponse.RelatedRisks.IsNull())
                        {
                            foreach (Domain.Create.NewRelatedItem newRelatedItem in newResponse.RelatedRisks)
                            {
                                context.ItemRelationships.Add(new DTOModels.ItemRelationship
                                {
                                    Id = Guid.NewGuid(),
                                    SourceId = newDTO.Id,
                                    SourceType = ItemTypeEnum.Response.EnumToString(),
                                    TargetId = newRelatedItem.ItemID,
                                    TargetType = ItemTypeEnum.Risk.EnumToString(),
                                    RelationshipType = ItemRelationshipTypeEnum.Related.EnumToString()
                                });
                            }
                        }

                        // Add related requirements
                        if (!newResponse.RelatedRequirements.IsNull())
                        {
                            foreach (Domain.Create.NewRelatedItem newRelatedItem in newResponse.RelatedRequirements)
                            {
                                context.ItemRelationships.Add(new DTOModels.ItemRelationship
                                {
                                    Id = Guid.NewGuid(),
                                    SourceId = newDTO.Id,
                                    SourceType = ItemTypeEnum.Response.EnumToString(),
                                    TargetId = newRelatedItem.ItemID,
                                    TargetType = ItemTypeEnum.Requirement.EnumToString(),
                                    RelationshipType = ItemRelationshipTypeEnum.Related.EnumToString()
                                });
                            }
                        }

                        // Saves this item's rows inside the shared transaction, so a later failure
                        // in the batch can still roll them back.
                        await context.SaveChangesAsync();

                        Domain.Response returnObj = _mapper.Map<Domain.Response>(newDTO);
                        returnObj.RelatedRisks = newResponse.RelatedRisks?.Select(newRelatedItem => new Domain.RelatedItem
                        {
                            ItemID = newRelatedItem.ItemID
                        }).ToList();
                        returnObj.RelatedRequirements = newResponse.RelatedRequirements?.Select(newRelatedItem => new Domain.RelatedItem
                        {
                            ItemID = newRelatedItem.ItemID
                        });
                        // Owners are joined in memory against the preloaded permission list, not
                        // read back from the database. Request owners without a permission row are
                        // dropped, and non-primary owners sort first.
                        var selectedOwners = newResponse.Owners.Join(existingAppPermissions, responseOwner => responseOwner.UserID, applicationPermission => applicationPermission.UserId,
                                (responseOwner, applicationPermission) => new { responseOwner, applicationPermission })
                                .Select(output => new Domain.Owner
                                {
                                    DisplayName = output.applicationPermission.DisplayName,
                                    Email = output.applicationPermission.Email,
                                    UserID = output.applicationPermission.UserId,
                                    IsPrimary = output.responseOwner.IsPrimary
                                }).OrderBy(x => x.IsPrimary).ThenBy(x => x.DisplayName).ToList();
                        returnObj.Owners = selectedOwners;
                        SetUserBaseMetaData(returnObj, existingAppPermissions);

                        var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();
                        // Notifications are sent per item before the transaction commits, and each
                        // call blocks until it completes.
                        _notificationRepository.CreateUserNotification(usersToNotify, returnObj, NotificationTypeEnum.Response, NotificationTriggerConditionEnum.Item_Created).Wait();
                        responses.Add(returnObj);
                    }

                }

                // Reached only when every item succeeded, so all new rows commit at once.
                await transaction.CommitAsync();

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
                await transaction.RollbackAsync();
                throw;
            }

            // Audit runs once after the commit over the whole returned list, which holds both
            // newly created and name-matched existing responses.
            await _auditControlChangeRepository.BatchLogEntityChanges(AuditChangeTypeEnum.Create, responses, null);

            return responses;
        }

        /// <summary>
        /// Delete a response by Id. If softDelete is false,
        /// it will hard delete the response. Otherwise,
        /// will set IsDeleted to true.
        /// </summary>
        /// <param name="id">The response ID</param>
        /// <param name="softDelete">When true, performs a soft delete.
        /// When false, performs a hard delete.</param>
        /// <exception cref="NotFoundException">If a response was not
        /// able to be found based on the provided ID value.</exception>
        public async Task DeleteResponse(Guid id, bool softDelete = true)
        {

            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var myUserID = await _identityService.GetMyUserID();

            DTOModels.Response existing = await context.Responses
                .Include(response => response.ResponseOwners)
                .Where(response => response.Id == id)
                .FirstOrDefaultAsync();

            // An unknown ID stops the delete before anything is changed.
            if (existing.IsNull()) throw new NotFoundException();

            // Mapped before any change and passed to the audit log as the prior state.
            DTOModels.Response existingUnmodified = _mapper.Map<DTOModels.Response>(existing);

            // Owners are captured before any removal, so notifications still target them after a
            // hard delete.
            var existingOwners = existing.ResponseOwners;

            // Soft delete only flags the row and stamps the modifier. Owners and links stay in
            // place, so RestoreResponse can bring the response back with them.
            if (softDelete)
            {
                existing.LastModifiedById = await _identityService.GetMyUserID();
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                existing.IsDeleted = true;
            }
            else
            {
                context.ResponseOwners.RemoveRange(existingOwners);
                // Hard delete removes links in both directions, where this response is source or
                // target. It then removes the response itself, so no relationship row is left
                // pointing at its ID.
                List<DTOModels.ItemRelationship> existingRelatedItems = await context.ItemRelationships.Where(x => x.SourceId == id || x.TargetId == id).ToListAsync();
                context.ItemRelationships.RemoveRange(existingRelatedItems);
                context.Responses.Remove(existing);
            }

            // A single save applies whichever branch ran, and the commit follows.
            await context.SaveChangesAsync();
            await transaction.CommitAsync();

            var usersToNotify = existingOwners.Select(user => user.UserId).ToList();
            await _notificationRepository.CreateUserNotification(usersToNotify, existing, NotificationTypeEnum.Response, NotificationTriggerConditionEnum.Item_Deleted);

            // The audit type follows the softDelete flag: SoftDelete or Delete.
            await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        /// <summary>
        /// Restore the response with the provided Id by
        /// setting the IsDeleted to false value.
        /// </summary>
        /// <param name="id">The response ID</param>
        /// <exception cref="NotFoundException">If a response was not
        /// able to be found based on the provided ID value.</exception>
        public async Task RestoreResponse(Guid id)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            // FindAsync looks up by primary key and can return an already tracked instance without
            // querying.
            var existing = await context.Responses.FindAsync(id);
            var existingUnmodified = _mapper.Map<DTOModels.Response>(existing);

            // An unknown ID raises NotFoundException before any change is made.
            if (existing == null)
                throw new NotFoundException();

            // Only the deleted flag changes. The last-modified fields are not stamped here, unlike
            // in soft delete.
            existing.IsDeleted = false;

            // Update marks every property as modified, so the save writes all columns of the row.
            context.Responses.Update(existing);

            // The audit call comes before SaveChanges.
            await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Restore, existing, existingUnmodified);

            await context.SaveChangesAsync();
        }

        public async Task<IEnumerable<Domain.AdminContentSearch.ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString)
        {
            // Raw SQL runs through Dapper on a fresh connection, not the EF context.
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            var parameters = new { name = searchString, EvaluationPeriodID = evaluationPeriodID };
            // A null search string turns the name filter off. Otherwise the text is matched
            // anywhere in the name with LIKE, so % and _ in the input act as wildcards. Values are
            // bound as parameters.
            var output = await connection.QueryAsync<Domain.AdminContentSearch.ListItem>(@"
                   select r.ID as ItemID, r.Name 
                   from Response r
                   where (@name IS NULL OR r.Name like '%' + @name + '%')
                        and r.EvaluationPeriodID = @EvaluationPeriodID
                        and r.IsDeleted = 0
                   order by r.Name asc
                ", parameters, commandType: CommandType.Text);

            return output;

        }

        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            var parameters = new { itemID };
            // Four result sets are joined by UNION, which also removes duplicate rows: the
            // response itself, the requirements and risks it links to as source, and the findings
            // that link to it as target. Finding rows always carry IsPrimary 0. The inner join to
            // ApplicationPermission after each left join keeps only rows whose owner has a
            // permission row.
            var dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(@"
                select r.ID, 'Response' as TypeLabel, 'Response' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                From Response r
	                left Join ResponseOwner ro on r.ID = ro.ResponseID
					join ApplicationPermission ap on ro.UserID = ap.UserId
                where r.ID = @itemID
	                and r.IsDeleted = 0

                union

                select r.ID, 'Requirement' as TypeLabel, 'Requirement' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                from Requirement r
	                left join RequirementOwner ro on r.ID = ro.RequirementID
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

                select f.ID, 'Finding' as TypeLabel, 'Finding' as Type, f.Name, f.Description, fo.UserID as OwnerID, 0 as IsPrimary, ap.DisplayName, ap.Email, f.LastModifiedDate as LastActivityDateTime
                from Finding f
	                left join FindingOwner fo on f.ID = fo.FindingID
					join ApplicationPermission ap on fo.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.SourceID = f.ID and ir.RelationshipType = 'Related'
                where ir.TargetID = @itemID
	                and f.IsDeleted = 0 
            ", parameters, commandType: CommandType.Text);

            // Groups the rows into one item per ID with its owners attached.
            var fullSet = ResolveDomainResult(dtoResult);
            // && binds tighter than ||, so each test reads: no filter given, or this owner is the
            // given user with the required primary state. Each condition must hold on some owner.
            // Example: primaryOwnerID P and ownerID null keeps items where P is a primary owner,
            // which excludes findings because they are always non-primary.
            fullSet = fullSet.Where(f => f.Owners.Any(o => (primaryOwnerID == null || o.UserID == primaryOwnerID && o.IsPrimary)) &&
                                             f.Owners.Any(o => (ownerID == null || o.UserID == ownerID && !o.IsPrimary)));

            // Returned as a list rather than the lazy Where sequence.
            return fullSet.ToList();
        }

        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());
            var parameters = new { evaluationPeriodID };
            // Only responses of the period, one row per owner with a permission row. The grouping
            // and owner filters that follow match the related-item search.
            var dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(@"
                select r.ID, 'Response' as TypeLabel, 'Response' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                From Response r
	                left Join ResponseOwner ro on r.ID = ro.ResponseID
					join ApplicationPermission ap on ro.UserID = ap.UserId
                where EvaluationPeriodID = @evaluationPeriodID
	                and r.IsDeleted = 0
                ", parameters, commandType: CommandType.Text);

            var fullSet = ResolveDomainResult(dtoResult);
            fullSet = fullSet.Where(f => f.Owners.Any(o => (primaryOwnerID == null || o.UserID == primaryOwnerID && o.IsPrimary)) &&
                                             f.Owners.Any(o => (ownerID == null || o.UserID == ownerID && !o.IsPrimary)));

            return fullSet.ToList();
        }

        /// <summary>
        /// Advances the shared counter until the formatted identifier is absent from
        /// foundIdentifiers, compared ignoring case. It then records the identifier there and
        /// returns it. If the passed identifier is already free, it is returned with the counter
        /// unchanged.
        /// </summary>
        private string ResolveIdentifierForBatchAdd(List<String> foundIdentifiers, String nextIdentifier, ref int identifierCounter)
        {
            while (foundIdentifiers.Any(x => x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
            {
                identifierCounter = identifierCounter + 1;
                nextIdentifier = String.Format(_config["IdentifierPrefix:Response"], identifierCounter.ToString());
            }

            foundIdentifiers.Add(nextIdentifier);

            return nextIdentifier;
        }

        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Identifiers of soft-deleted responses are not collected, so they can be handed out
            // again.
            var foundIdentifiers = context.Responses.Where(r => r.EvaluationPeriodId == evaluationPeriodID && r.IsDeleted == false).Select(r => r.Identifier).ToList();

            var identifierCounter = 1;

            // Tries counters 1, 2, 3 and so on, and returns the first formatted identifier not in
            // use, ignoring case. The loop ends because the used list is finite. Example: with
            // counters 1 and 3 used, it returns the counter-2 identifier.
            while (true)
            {
                var nextIdentifier = String.Format(_config["IdentifierPrefix:Response"], identifierCounter.ToString());

                if (foundIdentifiers.Any(x => x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
                {
                    identifierCounter++;
                    continue;
                }

                return nextIdentifier;
            }
        }

        public async Task<bool> HasRelatedItems(Guid id)
        {
            // Delegates to the shared base repository, tagged with the Response item type.
            return await _baseRepository.HasRelatedItems(id, ItemTypeEnum.Response);
        }
    }
}
