/*
 * Stores, reads and searches objectives and their links to owners, standards, citations and a
 * parent component, using an EF Core context for writes and detail reads and Dapper SQL for the
 * admin search lists. Most public methods open their own ApplicationContext or SqlConnection and
 * dispose it on return, so no database state is carried between calls; only the injected services
 * are shared. Create, batch create, delete and update run inside a database transaction, stamp the
 * calling user from the identity service and UTC times, then notify owners and write audit entries
 * through other injected repositories. Read paths map DTO rows to domain objects with AutoMapper
 * and fill owner display names by joining owner links to ApplicationPermission rows. Identifiers
 * for new objectives come from the configured IdentifierPrefix:Objective format string, using the
 * lowest counter not yet taken in the evaluation period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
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
using GALBERIX.ISQM.Domain.Request;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Objective = GALBERIX.ISQM.Domain.Objective;
using RelatedItemRow = GALBERIX.ISQM.Domain.AdminContentSearch.RelatedItemRow;
using Component = GALBERIX.ISQM.Data.DTOModels.Component;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Holds no per-call state of its own: every field is an injected service set once in the
    /// constructor, and the methods that query directly create and dispose their own context or
    /// connection, so one instance can serve consecutive calls.
    /// </summary>
    public class ObjectiveRepository : IObjectiveRepository
    {
        /// <summary>
        /// Supplies the connection string both for the EF Core ApplicationContext instances and for
        /// the raw SqlConnection used by the Dapper searches.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IValidationService _validationService;
        /// <summary>
        /// Read for the IdentifierPrefix:Objective format string; the identifier counter is passed
        /// to string.Format as its single argument.
        /// </summary>
        private readonly IConfiguration _config;
        private readonly IDefaultRepository _defaultRepository;
        private readonly ICitationRepository _citationRepository;
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        private readonly IBaseRepository _baseRepository;
        private readonly INotificationRepository _notificationRepository;

        /// <summary>
        /// Only stores the injected services; no connection is opened until a method runs.
        /// </summary>
        public ObjectiveRepository(IConnectionStringService connectionStringService, IMapper mapper, IIdentityService identityService, IValidationService validationService, IConfiguration config,
            IDefaultRepository defaultRepository, IAuditControlChangeRepository auditControlChangeRepository, IBaseRepository baseRepository, ICitationRepository citationRepository, INotificationRepository notificationRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _validationService = validationService;
            _config = config;
            _defaultRepository = defaultRepository;
            _auditControlChangeRepository = auditControlChangeRepository;
            _citationRepository = citationRepository;
            _notificationRepository = notificationRepository;
            _baseRepository = baseRepository;
        }

        #region Private Methods

        
        /// <summary>
        /// Collapses the one-row-per-owner SQL result into one RelatedItemRow per item ID: the
        /// first row of each ID group supplies the item fields through AutoMapper, and every row
        /// with that ID contributes one Owner, sorted by display name. For example, three rows for
        /// item X with owners B, A and C become one item whose Owners are A, B, C. Items are
        /// finally ordered by TypeLabel and then Name.
        /// </summary>
        private IEnumerable<RelatedItemRow> ResolveDomainResult(IEnumerable<DTOModels.RelatedItemRow> dtoResult)
        {

            var resolvedDtos = dtoResult.GroupBy(x => x.ID).Select(x => _mapper.Map<RelatedItemRow>(x.First())).ToList();

            // Owners are built by filtering the full dtoResult again rather than from the group,
            // so the input sequence is scanned once per item.
            IOrderedEnumerable<Owner> owners;
            foreach (var item in resolvedDtos)
            {
                owners = dtoResult.Where(x => x.ID == item.ID).Select(o => new Owner { UserID = o.OwnerID, IsPrimary = o.IsPrimary, DisplayName = o.DisplayName, Email = o.Email}).OrderBy(x => x.DisplayName);
                item.Owners = owners;
            }

            // OrderBy is deferred, so the sort runs when the caller enumerates the result; both
            // callers filter it first and then call ToList.
            IEnumerable<RelatedItemRow> resolvedResult = resolvedDtos.OrderBy(x => x.TypeLabel).ThenBy(x => x.Name);
            return resolvedResult;
        }

        /// <summary>
        /// Fills the creator and last-modifier display names from the preloaded permission list,
        /// falling back to "Unknown" when no permission row has the matching UserId.
        /// </summary>
        private void SetUserBaseMetaData(Objective returnObj, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            var applicationPermission = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.CreatedById);
            returnObj.CreatedByDisplayName = applicationPermission?.DisplayName ?? "Unknown";

            applicationPermission = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.LastModifiedById);
            returnObj.LastModifiedByDisplayName = applicationPermission?.DisplayName ?? "Unknown";
        }

        #endregion
        
        #region ADD, DELETE, RESTORE, AND UPDATE METHODS

        /// <summary>
        /// Executes adding a new Objective to the ISQM database storage
        /// </summary>
        /// <param name="newObjective">This is a NewObjective domain model object containing details of a new Objective to be added to the ISQM database</param>
        public async Task<Objective> CreateObjective(NewObjective newObjective)
        {
            // The context and its transaction are disposed when the method returns; disposing an
            // EF Core transaction that was never committed leaves its changes uncommitted.
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            // Initialized so the audit call after the try always receives an object; on the
            // failure path the exception is rethrown before it is used.
            Objective returnObj = new Objective();
            try
            {
                // Read once and stamped on both CreatedById and LastModifiedById, so the two
                // always match on a new objective.
                Guid myUserID = await _identityService.GetMyUserID();

                // Get any existing application permissions for finding display names.
                List<DTOModels.ApplicationPermission> existingAppPermissions = context.ApplicationPermissions.ToList();

                // Map the new Objective to a DTOModel
                DTOModels.Objective newDTO = _mapper.Map<DTOModels.Objective>(newObjective);
                // The key is generated here rather than by the database so the owner, standard,
                // citation and relationship rows below can reference it before SaveChangesAsync
                // runs.
                newDTO.Id = Guid.NewGuid();
                newDTO.CreatedById = myUserID;
                newDTO.LastModifiedById = myUserID;
                // DateTime.Now.ToUniversalTime() yields the same UTC instant as DateTime.UtcNow.
                newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
                // Copying the value makes CreatedDate and LastModifiedDate carry exactly the same
                // instant on creation.
                newDTO.CreatedDate = newDTO.LastModifiedDate;

                #region Create related items (Create, AddRelationship, AddXObject, LogEntityChange, CreateNotification)

                context.Objectives.Add(newDTO);

                // Each supplied owner becomes a link row carrying its IsPrimary flag; an empty
                // Owners list creates no links and, further down, notifies no one.
                foreach (var owner in newObjective.Owners)
                    context.ObjectiveOwners.Add(new ObjectiveOwner { ObjectiveId = newDTO.Id, UserId = owner.UserID, IsPrimary = owner.IsPrimary });

                foreach (var standard in newObjective.Standards)
                    context.ObjectiveStandards.Add(new ObjectiveStandard { ObjectiveId = newDTO.Id, StandardId = standard.ID });

                // The link rows below use the IDs of the citations this call returns, not anything
                // read from the input citations.
                var citations = await _citationRepository.BatchCreateCitations(newObjective.Citations);

                foreach (var citation in citations)
                    context.ObjectiveCitations.Add(new ObjectiveCitation { ObjectiveId = newDTO.Id, CitationId = citation.ID });

                // The Parent relationship records the component as source and the new objective as
                // target; DeleteObjective, UpdateObjective, GetAdminContentRelatedItems and
                // GetAllObjectivesByComponents all find an objective's parent through this
                // TargetId.
                context.ItemRelationships.Add(new ItemRelationship() { Id = Guid.NewGuid(), SourceId = newObjective.ComponentID, SourceType = ItemTypeEnum.Component.EnumToString(), TargetId = newDTO.Id, TargetType = ItemTypeEnum.Objective.EnumToString(), RelationshipType = ItemRelationshipTypeEnum.Parent.EnumToString() });

                // One save writes the objective and all its link rows; they stay uncommitted until
                // CommitAsync, so a later failure inside this try rolls all of them back.
                await context.SaveChangesAsync();
                #endregion

                #region Send back DTO for any permissions that should be displayed on front end.
                // Mapping back to domain object to send back display names and other client side elements.
                returnObj = _mapper.Map<Objective>(newDTO);

                // Getting display names
                var owners = context.ObjectiveOwners.Join(context.ApplicationPermissions,
                                                objectiveOwner => objectiveOwner.UserId,
                                                applicationPermission => applicationPermission.UserId,
                                                (objectiveOwner, applicationPermission) => new {objectiveOwner, applicationPermission})
                                                .Where(output => output.objectiveOwner.ObjectiveId == returnObj.ID)
                                                .Select(output => new Owner {
                                                    DisplayName = output.applicationPermission.DisplayName,
                                                    Email = output.applicationPermission.Email,
                                                    UserID = output.applicationPermission.UserId,
                                                    IsPrimary = output.objectiveOwner.IsPrimary
                                                })
                                                .OrderBy(x => x.IsPrimary)
                                                .ThenBy(x => x.DisplayName).ToList();

                // Owners come from a query against the just-saved link rows joined to
                // ApplicationPermission, so an owner with no permission row is left out; the list
                // puts non-primary owners first because false sorts before true, then orders by
                // display name.
                returnObj.Owners = owners;

                // The Select is deferred: GetStandard is called, and blocked on through .Result,
                // each time Standards is enumerated, not at this line.
                returnObj.Standards = newObjective.Standards.Select(newStandard => _defaultRepository.GetStandard(newStandard.ID).Result);
                returnObj.Citations = citations;

                #endregion

                // Uses the permission list loaded before the insert to fill the creator and
                // modifier names.
                SetUserBaseMetaData(returnObj, existingAppPermissions);

                // Only owners that survived the permission join are notified, and the notification
                // is created before the commit, inside the try.
                var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();
                await _notificationRepository.CreateUserNotification(usersToNotify, returnObj, NotificationTypeEnum.Objective, NotificationTriggerConditionEnum.Item_Created);

                // Commit happens only after the notification call returns; any exception before
                // this point is caught below and rolls back the insert.
                await transaction.CommitAsync();
            }
            catch (Exception exception)
            {
                // Traces the exception, rolls back, and rethrows with throw; so the original stack
                // trace is kept.
                Trace.WriteLine(exception);
                await transaction.RollbackAsync();
                throw;
            }

            // Runs after the commit and outside the try, so a failure while writing the audit
            // entry reaches the caller while the objective stays saved.
            await _auditControlChangeRepository.LogEntityChange<Objective>(AuditChangeTypeEnum.Create, returnObj);

            return returnObj;

        }

        /// <summary>
        /// Executes adding new Objectives to the ISQM database storage
        /// </summary>
        /// <param name="newObjectives">This is a collection of NewObjective domain model objects containing details of new Objectives to be added to the ISQM database</param>
        public async Task<IEnumerable<Objective>> BatchCreateObjectives(IEnumerable<NewObjective> newObjectives)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            var objectives = new List<Objective>();

            // The evaluation period of the first new objective is used for the whole batch; an
            // empty sequence makes First throw InvalidOperationException before the try, with
            // nothing written. This list has no IsDeleted filter, so deleted objectives are
            // included.
            var existingObjectives = await context.Objectives.Where(objective => objective.EvaluationPeriodId == newObjectives.First().EvaluationPeriodID).ToListAsync();

            // Get any existing application permissions for finding display names.
            List<DTOModels.ApplicationPermission> existingAppPermissions = context.ApplicationPermissions.ToList();

            // Get all of the existing identifiers
            var foundIdentifiers = context.Objectives
                .Where(objective => objective.EvaluationPeriodId == newObjectives.First().EvaluationPeriodID && objective.IsDeleted == false)
                .Select(r => r.Identifier)
                .ToList();

            int identifierCounter = 1;
            // nextIdentifier is the string for counter 1 and is passed by value to
            // ResolveIdentifierForBatchAdd on every loop pass, while the counter is passed by ref
            // so it keeps growing across objectives.
            var nextIdentifier = string.Format(_config["IdentifierPrefix:Objective"], identifierCounter.ToString());

            #region Create related items (Create, AddRelationship, AddXObject, LogEntityChange)

            // Read once, outside the loop, and stamped on every new objective in the batch.
            Guid myUserID = await _identityService.GetMyUserID();

            try
            {
                foreach (var newObjective in newObjectives)
                {
                    // Name matching is exact, case-sensitive equality against objectives already
                    // stored in the period, deleted ones included; a match skips creation and
                    // returns the stored objective mapped without owners, standards or citations.
                    // Objectives created earlier in this same batch are not added to
                    // existingObjectives, so they are never matched here.
                    if (existingObjectives.Any(existingObjective => existingObjective.Name.Equals(newObjective.Name)))
                    {
                        var existingObjective = existingObjectives.First(@as => @as.Name.Equals(newObjective.Name));
                        objectives.Add(_mapper.Map<Objective>(existingObjective));
                        continue;
                    }
                    // Map the new Objective to a DTOModel
                    var newDTO = _mapper.Map<DTOModels.Objective>(newObjective);
                    newDTO.Id = Guid.NewGuid();

                    // Resolve the identifier
                    newDTO.Identifier = ResolveIdentifierForBatchAdd(foundIdentifiers, nextIdentifier, ref identifierCounter);

                    newDTO.CreatedById = myUserID;
                    newDTO.LastModifiedById = myUserID;
                    newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
                    newDTO.CreatedDate = newDTO.LastModifiedDate;

                    // All loop passes share this context and the one transaction opened above, so
                    // each objective's rows are saved at the end of its own pass but committed
                    // together.
                    context.Objectives.Add(newDTO);

                    foreach (var owner in newObjective.Owners)
                        context.ObjectiveOwners.Add(new ObjectiveOwner { ObjectiveId = newDTO.Id, UserId = owner.UserID, IsPrimary = owner.IsPrimary });

                    foreach (var standard in newObjective.Standards)
                        context.ObjectiveStandards.Add(new ObjectiveStandard { ObjectiveId = newDTO.Id, StandardId = standard.ID });

                    var citations = await _citationRepository.BatchCreateCitations(newObjective.Citations);

                    foreach (var citation in citations)
                        context.ObjectiveCitations.Add(new ObjectiveCitation { ObjectiveId = newDTO.Id, CitationId = citation.ID });

                    context
                        .ItemRelationships.Add(new ItemRelationship
                        {
                            Id = Guid.NewGuid(),
                            SourceId = newObjective.ComponentID,
                            SourceType = ItemTypeEnum.Component.EnumToString(),
                            TargetId = newDTO.Id,
                            TargetType = ItemTypeEnum.Objective.EnumToString(),
                            RelationshipType = ItemRelationshipTypeEnum.Parent.EnumToString()
                        });

                    // Saving inside the loop lets each pass read its own writes; nothing becomes
                    // visible outside the transaction until the single commit.
                    await context.SaveChangesAsync();

                    #region Send back DTO for any permissions that should be displayed on front end.
                    // Mapping back to domain object to send back display names and other client side elements.
                    var returnObj = _mapper.Map<Objective>(newDTO);

                    // Getting display names
                    var owners = newObjective.Owners.Join(existingAppPermissions,
                            objectiveOwner => objectiveOwner.UserID,
                            applicationPermission => applicationPermission.UserId,
                            (objectiveOwner, applicationPermission) => new { objectiveOwner, applicationPermission })
                        .Select(output => new Owner
                        {
                            DisplayName = output.applicationPermission.DisplayName,
                            Email = output.applicationPermission.Email,
                            UserID = output.applicationPermission.UserId,
                            IsPrimary = output.objectiveOwner.IsPrimary
                        })
                        .OrderBy(x => x.IsPrimary)
                        .ThenBy(x => x.DisplayName).ToList();

                    // Unlike CreateObjective, owners are joined in memory from the input owner
                    // list to the preloaded permission list, so no query is issued; ordering is
                    // still non-primary first, then display name.
                    returnObj.Owners = owners;

                    returnObj.Standards = newObjective.Standards.Select(newStandard => _defaultRepository.GetStandard(newStandard.ID).Result);
                    returnObj.Citations = citations;

                    #endregion

                    SetUserBaseMetaData(returnObj, existingAppPermissions);

                    var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();
                    // One notification call per created objective, sent to that objective's owners
                    // before the batch commits.
                    await _notificationRepository.CreateUserNotification(usersToNotify, returnObj, NotificationTypeEnum.Objective, NotificationTriggerConditionEnum.Item_Created);

                    objectives.Add(returnObj);
                }

                // A single commit covers every objective in the batch; an exception for any one of
                // them rolls back the rows saved by earlier passes as well.
                await transaction.CommitAsync();
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception);
                await transaction.RollbackAsync();
                throw;
            }

            // Logs every returned objective, including stored ones matched by name and not created
            // here, and runs after the commit, outside the try.
            await _auditControlChangeRepository.BatchLogEntityChanges<Objective>(AuditChangeTypeEnum.Create, objectives);

            #endregion


            return objectives;
        }

        /// <summary>
        /// Executes deleting an Objective from the ISQM database storage
        /// </summary>
        /// <param name="id">This is a GUID of the ID of the Objective to delete from the ISQM database</param>
        public async Task DeleteObjective(Guid id, bool softDelete = true)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            await using IDbContextTransaction transaction = await context.Database.BeginTransactionAsync();

            Guid usersID = await _identityService.GetMyUserID();
            // Owners are loaded with the objective so their IDs are available for the notification
            // after the delete; a missing ID throws NotFoundException before anything changes.
            DTOModels.Objective existing = await context.Objectives.Include(objective => objective.ObjectiveOwners).FirstOrDefaultAsync(objective => objective.Id == id);
            if (existing.IsNull()) throw new NotFoundException();

            // Taken before any change, this is the before-state handed to the audit log with the
            // changed entity.
            DTOModels.Objective existingUnmodified = _mapper.Map<DTOModels.Objective>(existing);

            var existingOwners = existing.ObjectiveOwners;

            // The soft path keeps the row and all its links and only flags it and stamps the
            // modifier; the listing and identifier queries in this class skip rows with IsDeleted
            // set, while GetObjective still finds it by ID.
            if (softDelete)
            {
                existing.LastModifiedById = await _identityService.GetMyUserID();
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                existing.IsDeleted = true;
            }
            else
            {
                // The hard path removes owner, standard and citation links, and only those
                // ItemRelationship rows whose target is this objective, then the objective row;
                // all removals are written by the one save below.
                context.ObjectiveOwners.RemoveRange(existingOwners);
                List<ObjectiveStandard> existingStandards = await context.ObjectiveStandards.Where(x => x.ObjectiveId == id).ToListAsync();
                context.ObjectiveStandards.RemoveRange(existingStandards);
                List<ObjectiveCitation> existingCitations = await context.ObjectiveCitations.Where(x => x.ObjectiveId == id).ToListAsync();
                context.ObjectiveCitations.RemoveRange(existingCitations);
                List<ItemRelationship> existingRelationships = await context.ItemRelationships.Where(x => x.TargetId == id).ToListAsync();
                context.ItemRelationships.RemoveRange(existingRelationships);
                context.Objectives.Remove(existing);
                // After a hard delete, the notification and audit calls below receive null as the
                // entity, while the snapshot still carries the removed values.
                existing = null;
            }

            // No catch here: an exception before CommitAsync disposes the transaction uncommitted,
            // and one after it leaves the deletion in place.
            await context.SaveChangesAsync();
            await transaction.CommitAsync();

            // Uses the owners loaded by the Include at the start of the method.
            var usersToNotify = existingOwners.Select(user => user.UserId).ToList();
            await _notificationRepository.CreateUserNotification(usersToNotify, existing, NotificationTypeEnum.Objective, NotificationTriggerConditionEnum.Item_Deleted);
            
            // The audit change type follows the softDelete flag, and the pre-change snapshot is
            // passed alongside the current entity.
            await _auditControlChangeRepository.LogEntityChange<DTOModels.Objective>(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
        }

        /// <summary>
        /// Executes restoring a deleted Objective in the ISQM database storage
        /// </summary>
        /// <param name="id">GUID of the ID of the Objective to be restored</param>
        public async Task RestoreObjective(Guid id)
        {
            // Works without an explicit transaction; the single SaveChangesAsync at the end is the
            // only write.
            await using var context = new ApplicationContext(_connectionStringService);
            // FindAsync looks up by primary key and returns null when no row matches.
            DTOModels.Objective existing = await context.Objectives.FindAsync(id);
            DTOModels.Objective existingUnmodified = _mapper.Map<DTOModels.Objective>(existing);

            if (existing == null) throw new NotFoundException();

            // Only IsDeleted is reset; LastModifiedById and LastModifiedDate keep whatever values
            // they had.
            existing.IsDeleted = false;
            // Update marks the whole entity modified, so SaveChangesAsync writes all its columns,
            // not only IsDeleted.
            context.Objectives.Update(existing);

            await _auditControlChangeRepository.LogEntityChange<DTOModels.Objective>(AuditChangeTypeEnum.Restore, existing, existingUnmodified);
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Executes selecting an Objective from the ISQM database storage
        /// </summary>
        /// <param name="id">GUID of the ID of the Objective to be returned</param>
        public async Task<Objective> GetObjective(Guid id)
        {
            // Assembles a full objective: base fields, owners with display names, standards and
            // citations fetched one at a time through the other repositories, and the parent chain
            // from the base repository.
            await using var context = new ApplicationContext(_connectionStringService);
            Objective returnObj = new Objective();

            try
            {
                var existingObjective = await context.Objectives.FirstOrDefaultAsync(objective => objective.Id.Equals(id));
                // Map the Objective to the domain object
                returnObj = _mapper.Map<Domain.Objective>(existingObjective);

                // Get any existing application permissions for finding display names.
                List<DTOModels.ApplicationPermission> existingAppPermissions = context.ApplicationPermissions.ToList();

                // Get the owners of the Objective and display their display names
                var owners = context.ObjectiveOwners.Join(context.ApplicationPermissions,
                    objectiveOwner => objectiveOwner.UserId,
                    applicationPermission => applicationPermission.UserId,
                    (objectiveOwner, applicationPermission) => new { objectiveOwner, applicationPermission })
                    .Where(output => output.objectiveOwner.ObjectiveId == returnObj.ID)
                .Select(output => new Owner
                {
                    DisplayName = output.applicationPermission.DisplayName,
                    Email = output.applicationPermission.Email,
                    UserID = output.applicationPermission.UserId,
                    IsPrimary = output.objectiveOwner.IsPrimary
                })
                .OrderBy(x => x.IsPrimary)
                .ThenBy(x => x.DisplayName).ToList();

                // Owner ordering matches the other methods: non-primary owners first, then by
                // display name.
                returnObj.Owners = owners;

                var existingStandards = await context.ObjectiveStandards
                    .Where(objectiveStandard => objectiveStandard.ObjectiveId == id)
                    .ToListAsync();

                var standards = new List<Domain.Standard>();

            // One awaited GetStandard call per link row, in sequence, so n linked standards cost n
            // separate lookups.
            foreach (var objectiveStandard in existingStandards)
                standards.Add(await _defaultRepository.GetStandard(objectiveStandard.StandardId));

            returnObj.Standards = standards;
            
            var existingCitations = await context.ObjectiveCitations
                    .Where(objectiveCitation => objectiveCitation.ObjectiveId == id)
                    .ToListAsync();

                var citations = new List<Domain.Citation>();
                // Citations are fetched the same way as standards, one GetCitation call per link
                // row.
                foreach (var objectiveCitation in existingCitations)
                    citations.Add(await _citationRepository.GetCitation(objectiveCitation.CitationId));

                returnObj.Citations = citations;

                // The explicit cast requires the base repository to return an actual
                // List<RelatedItem>; any other sequence type throws InvalidCastException at run
                // time.
                returnObj.Parents = (List<RelatedItem>) await _baseRepository.GetParentTreeAsync(returnObj);
            }
            catch (AuthenticationException)
            {
                // Authentication failures pass straight through without tracing; every other
                // exception is traced and then rethrown.
                throw;
            }
            catch (Exception exception) // catch-all for anything we don't properly handle
            {
                Trace.WriteLine(exception);
                throw;
            }

            return returnObj;
        }

        /// <summary>
        /// Executes updating of a Objective in the ISQM database storage
        /// </summary>
        /// <param name="updated">This is a UpdateObjective domain model object containing details of an Objective to be updated in the ISQM database</param>
        public async Task UpdateObjective(UpdateObjective updated)
        {
            // Overwrites the objective's scalar fields, reconciles its owner, standard and
            // citation links against the request, re-points the Parent relationship when a
            // different component is given, then commits, audits and notifies.
            await using var context = new ApplicationContext(_connectionStringService);
            await using var transaction = await context.Database.BeginTransactionAsync();
            try
            {
                Guid usersID = await _identityService.GetMyUserID();

                Objective returnObj = new Objective();
                // Owners are loaded with the objective so the diff below works on tracked
                // entities; a missing ID throws NotFoundException inside the try, which rolls back
                // and rethrows.
                DTOModels.Objective existing = await context.Objectives.Include(objective => objective.ObjectiveOwners).FirstOrDefaultAsync(objective => objective.Id == updated.ID);
                if (existing.IsNull()) throw new NotFoundException();

                DTOModels.Objective existingUnmodified = _mapper.Map<DTOModels.Objective>(existing);
                // ObjectiveOwners is included in the query above, so this holds the stored owners.
                ICollection<ObjectiveOwner> existingOwners = existing.ObjectiveOwners;
                // Standard and citation links are read up front so the diffs compare against the
                // stored state. For owners, stored {A primary, B} against requested {B primary, C}
                // removes A, sets B to primary and adds C.
                List<ObjectiveStandard> existingStandards = await context.ObjectiveStandards.Where(x => x.ObjectiveId == updated.ID).ToListAsync();
                List<ObjectiveCitation> existingCitations = await context.ObjectiveCitations.Where(x => x.ObjectiveId == updated.ID).ToListAsync();

                #region UPDATE OBJECTIVE ITEM

                // Identifier, Version, Category, Name and Description are overwritten from the
                // request exactly as given, including null or empty values.
                existing.Identifier = updated.Identifier;
                existing.Version = updated.Version;
                existing.Category = updated.Category;
                existing.Name = updated.Name;
                existing.Description = updated.Description;
                existing.LastModifiedById = await _identityService.GetMyUserID();
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                // The lock counter goes up by one on every update, for example 4 becomes 5.
                existing.OptimisticLockField = existing.OptimisticLockField + 1;

                #endregion

                #region UPDATE OBJECTIVE ITEM RELATED ASSETS

                #region OWNERS

                // Compare existing owners with updated and remove any that are not in the updated collection
                foreach (ObjectiveOwner existingOwner in existingOwners)
                    if (updated.Owners.All(updatedOwner => !existingOwner.UserId.Equals(updatedOwner.UserID)))
                        context.ObjectiveOwners.Remove(existingOwner);

                // Compare updated owners with existing and add any that aren't already in the collection; those that are take the sent primary flag
                foreach (UpdateOwner updatedOwner in updated.Owners)
                    if (existingOwners.All(existingOwner => !existingOwner.UserId.Equals(updatedOwner.UserID)))
                        context.ObjectiveOwners.Add(new ObjectiveOwner
                        {
                            ObjectiveId = updated.ID,
                            UserId = updatedOwner.UserID,
                            IsPrimary = updatedOwner.IsPrimary
                        });
                    else
                        existingOwners.First(existingOwner => existingOwner.UserId.Equals(updatedOwner.UserID)).IsPrimary = updatedOwner.IsPrimary;

                #endregion

                #region STANDARDS

                // Compare existing standards with updated and remove any that are not in the updated collection
                foreach (ObjectiveStandard existingStandard in existingStandards)
                    if (updated.Standards.All(updatedStandard => !existingStandard.StandardId.Equals(updatedStandard.ID)))
                        context.ObjectiveStandards.Remove(existingStandard);

                // Compare updated standards with existing and add any that aren't already in the collection
                foreach (UpdateStandardReference updatedStandard in updated.Standards)
                    if (existingStandards.All(existingStandard => !existingStandard.StandardId.Equals(updatedStandard.ID)))
                        context.ObjectiveStandards.Add(new ObjectiveStandard { ObjectiveId = updated.ID, StandardId = updatedStandard.ID });

                #endregion

                #region CITATIONS

                // Compare existing citations with updated and remove any that are not in the updated collection
                IEnumerable<Domain.Citation> newCitations = await _citationRepository.BatchCreateCitations(updated.Citations);
                // New citations are created first through BatchCreateCitations, and the diff
                // compares stored link rows with the IDs of the returned citations; stored links
                // {c1, c2} against returned {c2, c3} remove c1 and add c3.
                bool citationIsAlreadyRelated;
                foreach (ObjectiveCitation existingCitation in existingCitations)
                    if (newCitations.All(updatedCitation => !existingCitation.CitationId.Equals(updatedCitation.ID)))
                        context.ObjectiveCitations.Remove(existingCitation);

                // Compare updated citations with existing and add any that aren't already in the collection
                foreach (Domain.Citation updatedCitation in newCitations)
                {
                    // Same membership test as the removal loop above, written with Any instead of
                    // a negated All.
                    citationIsAlreadyRelated = existingCitations.Any(existingCitation => existingCitation.CitationId.Equals(updatedCitation.ID));
                    if (!citationIsAlreadyRelated)
                        context.ObjectiveCitations.Add(new ObjectiveCitation { ObjectiveId = updated.ID, CitationId = updatedCitation.ID });
                }
                #endregion

                #endregion

                // Update marks every column of the objective modified, so all its fields are
                // written on save.
                context.Objectives.Update(existing);

                #region New related items (AddRelationship, LogEntityChange)

                // Loads every relationship targeting this objective and picks, in memory, the
                // first one of Parent type; ContinueWith only runs once the query task has
                // finished, so reading t.Result there does not wait.
                ItemRelationship itemRelationship = await context.ItemRelationships.Where(x => x.TargetId == updated.ID).ToListAsync().ContinueWith(t => t.Result.Find(x => x.RelationshipType == ItemRelationshipTypeEnum.Parent.EnumToString()));
                // The parent is changed only when a ComponentID is supplied and differs from the
                // stored source; a null ComponentID leaves the parent as it was.
                if (updated.ComponentID != null && itemRelationship.SourceId != updated.ComponentID)
                {
                    itemRelationship.SourceId = updated.ComponentID;
                    context.ItemRelationships.Update(itemRelationship);
                }

                // Save and commit cover the field, link and parent changes together; the steps
                // after the commit read the saved data but cannot undo it.
                await context.SaveChangesAsync();
                await transaction.CommitAsync();

                #endregion

                #region Send back DTO for any permissions that should be displayed on front end.
                // Mapping back to Domain object to send back display names and other client side elements.
                returnObj = _mapper.Map<Objective>(existing);

                // Audited with the before-snapshot taken at the start and the updated entity.
                await _auditControlChangeRepository.LogEntityChange<DTOModels.Objective>(AuditChangeTypeEnum.Update, existing, existingUnmodified);

                // Get any existing application permissions for finding display names.
                List<DTOModels.ApplicationPermission> existingAppPermissions = context.ApplicationPermissions.ToList();

                #region Getting display names
                // Owners
                var owners = context.ObjectiveOwners.Join(context.ApplicationPermissions,
                            objectiveOwner => objectiveOwner.UserId,
                            applicationPermission => applicationPermission.UserId,
                            (objectiveOwner, applicationPermission) => new { objectiveOwner, applicationPermission })
                            .Where(output => output.objectiveOwner.ObjectiveId == returnObj.ID)
                            .Select(output => new Owner
                            {
                                DisplayName = output.applicationPermission.DisplayName,
                                Email = output.applicationPermission.Email,
                                UserID = output.applicationPermission.UserId,
                                IsPrimary = output.objectiveOwner.IsPrimary
                            })
                            .OrderBy(x => x.IsPrimary)
                            .ThenBy(x => x.DisplayName).ToList();

                // Owners are re-read from the database after the commit, so the returned list
                // reflects the added and removed links, joined to permission rows for names.
                returnObj.Owners = owners;

               
                var standards = new List<Domain.Standard>();

            foreach (var objectiveStandard in existingStandards)
                 standards.Add(await _defaultRepository.GetStandard(objectiveStandard.StandardId));

                returnObj.Standards = standards;

                // The citations returned are those produced by BatchCreateCitations for this
                // request.
                returnObj.Citations = newCitations;
                #endregion

                #endregion
                
                // Uses the permission list loaded just above to fill the creator and modifier
                // names.
                SetUserBaseMetaData(returnObj, existingAppPermissions);

                var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();
                // Notifies the owner set as it stands after the update; owners removed by this
                // update are not in the list.
                await _notificationRepository.CreateUserNotification(usersToNotify, returnObj, NotificationTypeEnum.Objective, NotificationTriggerConditionEnum.Item_Updated);

            }
            catch (AuthenticationException)
            {
                // Authentication failures are rethrown without tracing or an explicit rollback
                // call; the disposed transaction handles any uncommitted work.
                throw;
            }
            catch (Exception exception)
            {
                // Traces, rolls back and rethrows any other exception with its original stack
                // trace.
                Trace.WriteLine(exception);
                await transaction.RollbackAsync();
                throw;
            }
        }

        #endregion

        #region SEARCHING METHODS

        /// <summary>
        /// Executes searching for a list of Objectives in the ISQM database storage
        /// </summary>
        /// <param name="evaluationPeriodID">This is a required GUID evaluation period ID to filter the results by</param>
        /// <param name="searchString">This is an optional property used to search for Objectives with a string</param>
        public async Task<IEnumerable<ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString = null)
        {
            // Uses Dapper over a plain SqlConnection rather than the EF context for this list
            // query.
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());

            // A null searchString sends NULL, which the IS NULL test turns into no name filter;
            // otherwise the name is matched as a substring with LIKE, where % and _ in the search
            // text act as wildcards.
            var parameters = new { Name = searchString, EvaluationPeriodID = evaluationPeriodID };

            // Returns ID and name pairs for non-deleted objectives of the given period only,
            // sorted by name.
            var output = await connection.QueryAsync<GALBERIX.ISQM.Domain.AdminContentSearch.ListItem>(@"
                select o.ID as ItemID, o.Name 
                from Objective o
                where (@name IS NULL OR o.Name like '%' + @name + '%')
	                and o.EvaluationPeriodID = @EvaluationPeriodID
                    and o.IsDeleted = 0
                order by o.Name asc
             ", parameters, commandType: CommandType.Text);

            return output;
        }

        /// <summary>
        /// Returns a list of related items with an item name and type
        /// </summary>
        public async Task<IEnumerable<RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());

            // ItemID is the only SQL parameter; the owner filters are applied in memory after the
            // rows are grouped.
            var parameters = new { ItemID = itemID };

            // Four selects are combined with UNION, which also drops identical rows: components
            // that are the Parent source of the item, the item itself, and findings and risks
            // linked to it through Related relationships. Each select yields one row per owner
            // that has an ApplicationPermission row, and findings always report IsPrimary as 0.
            var dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(@"
                select c.ID, 'Component' as TypeLabel, 'Component' as Type, c.Name, c.Description, co.UserID as OwnerID, co.IsPrimary, ap.DisplayName, ap.Email, c.LastModifiedDate as LastActivityDateTime
                from Component c
	                left join ComponentOwner co on c.ID = co.ComponentID
					join ApplicationPermission ap on co.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.SourceID = c.ID and ir.RelationshipType = 'Parent'
                where ir.TargetID = @itemID
	                and c.IsDeleted = 0 

                union

                select o.ID, 'Objective' as TypeLabel, 'Objective' as Type, o.Name, o.Description, oo.UserID as OwnerID, oo.IsPrimary, ap.DisplayName, ap.Email, o.LastModifiedDate as LastActivityDateTime
                from Objective o
	                left join ObjectiveOwner oo on o.ID = oo.ObjectiveID
					join ApplicationPermission ap on oo.UserID = ap.UserId
                where o.ID = @itemID
	                and o.IsDeleted = 0

                union

                select f.ID, 'Finding' as TypeLabel, 'Finding' as Type, f.Name, f.Description, fo.UserID as OwnerID, 0 as IsPrimary, ap.DisplayName, ap.Email, f.LastModifiedDate as LastActivityDateTime
                from Finding f
	                left join FindingOwner fo on f.ID = fo.FindingID
					join ApplicationPermission ap on fo.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.SourceID = f.ID and ir.RelationshipType = 'Related'
                where ir.TargetID = @itemID
	                and f.IsDeleted = 0 
	
                union

                select r.ID, 'Risk' as TypeLabel, 'Risk' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                from Risk r
	                left join RiskOwner ro on r.ID = ro.RiskID
					join ApplicationPermission ap on ro.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.SourceID = r.ID and ir.RelationshipType = 'Related'
                where ir.TargetID = @itemID
	                and r.IsDeleted = 0
            ", parameters, commandType: CommandType.Text);

            // Merges the per-owner rows into one row per item, each carrying its full owner list.
            var fullSet = ResolveDomainResult(dtoResult);

            //filter on logic outside of the query

            //found the related component, filter on owner id and primary owner id
            fullSet = fullSet.Where(f => f.Owners.Any(o => (primaryOwnerID.HasValue ? (o.UserID == primaryOwnerID && o.IsPrimary) : true))
            && f.Owners.Any(o => (ownerID.HasValue ? (o.UserID == ownerID && !o.IsPrimary) : true)));

            // The primary filter keeps an item only if one owner has that UserID and is primary;
            // the owner filter needs that UserID on a non-primary owner. With primaryOwnerID P and
            // ownerID Q, an item owned by P as primary and Q as non-primary stays, while one owned
            // only by Q as primary is dropped. With both null, an item is kept if it has at least
            // one owner. Because findings report IsPrimary as 0, any primaryOwnerID filter removes
            // every finding.
            return fullSet.ToList();
        }

        /// <summary>
        /// Returns all objectives with owner information relevant to the objective owner
        /// </summary>
        public async Task<IEnumerable<RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString());

            var parameters = new { evaluationPeriodID = evaluationPeriodID };

            // Returns one row per owner with a permission row, for every non-deleted objective in
            // the period; grouping and sorting happen in ResolveDomainResult.
            var dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(@"
                select o.ID, 'Objective' as TypeLabel, 'Objective' as Type, o.Name, o.Description, oo.UserID as OwnerID, oo.IsPrimary, ap.DisplayName, ap.Email, o.LastModifiedDate as LastActivityDateTime
                from Objective o
	                left join ObjectiveOwner oo on o.ID = oo.ObjectiveID
					join ApplicationPermission ap on oo.UserID = ap.UserId
                where EvaluationPeriodID = @evaluationPeriodID
	                and o.IsDeleted = 0
             ", parameters, commandType: CommandType.Text);

            var fullSet = ResolveDomainResult(dtoResult);

            //filter on logic outside of the query

            //filter on owner id and primary owner id
            fullSet = fullSet.Where(f => f.Owners.Any(o => (primaryOwnerID.HasValue ? (o.UserID == primaryOwnerID && o.IsPrimary) : true))
            && f.Owners.Any(o => (ownerID.HasValue ? (o.UserID == ownerID && !o.IsPrimary) : true)));

            // Applies the same owner filter rules as GetAdminContentRelatedItems before
            // materializing the list.
            return fullSet.ToList();
        }

        /// <summary>
        /// Returns the next available identifier for a new objective
        /// </summary>
        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Get all of the existing identifiers
            var foundIdentifiers = context.Objectives
                .Where(r => r.EvaluationPeriodId == evaluationPeriodID && r.IsDeleted == false)
                .Select(r => r.Identifier)
                .ToList();

            // Counts up from 1 and returns the first formatted identifier not used by a
            // non-deleted objective in the period, compared case-insensitively. With identifiers
            // for counters 1, 2 and 4 in use, it returns the one for 3; identifiers of deleted
            // objectives can be handed out again.
            int identifierCounter = 1;
            string nextIdentifier;
            while (true)
            {
                // The format string is read from IConfiguration again on each pass through the
                // loop.
                nextIdentifier = string.Format(_config["IdentifierPrefix:Objective"], identifierCounter.ToString());
                if (foundIdentifiers.Any(x => x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
                    identifierCounter++;
                else
                    break;
            }

            return nextIdentifier;
        }

        /// <summary>
        /// Hands out the next identifier in a batch without reusing one already taken, including
        /// those given earlier in the same batch. The caller always passes the counter-1 string by
        /// value but the counter by ref; since each returned identifier is added to
        /// foundIdentifiers, the next call finds that string taken and advances from the saved
        /// counter. With none stored: the first call returns counter 1, the second finds it taken
        /// and moves to 2, the third moves to 3.
        /// </summary>
        private string ResolveIdentifierForBatchAdd(List<string> foundIdentifiers, string nextIdentifier, ref int identifierCounter)
        {
            while (true)
            {
                if (foundIdentifiers.Any(x => x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
                {
                    identifierCounter++;
                    nextIdentifier = string.Format(_config["IdentifierPrefix:Objective"], identifierCounter.ToString());
                }
                else
                {
                    // Recording the identifier here is what stops a later call in the same batch
                    // from returning it again.
                    foundIdentifiers.Add(nextIdentifier);
                    return nextIdentifier;
                }
            }
        }

        /// <summary>
        /// Executes selecting a filtered list of Objectives from the ISQM database storage
        /// </summary>
        /// <param name="evaluationPeriodID">This is a required GUID evaluation period ID to filter the results by</param>
        /// <param name="isTrimmed">Returns a trimmed objective</param>
        public async Task<IEnumerable<Objective>> GetAllObjectives(Guid evaluationPeriodID, bool isTrimmed=false)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            // Loads the non-deleted objectives of the period into memory before any per-item work.
            var existing = context.Objectives.Where(r => r.EvaluationPeriodId == evaluationPeriodID && r.IsDeleted == false).ToList();
            var returnval = new List<Objective>();
            // Get any existing application permissions for finding display names.
            List<DTOModels.ApplicationPermission> existingAppPermissions = context.ApplicationPermissions.ToList();

            existing.ForEach(item =>
            {
                var tmp = _mapper.Map<Objective>(item);
                
                // isTrimmed skips owners and display names, so trimmed results carry only the
                // mapped base fields and save one query per objective.
                if (!isTrimmed){
                    #region POPULATE OBJECTIVE ITEM RELATED ASSETS
                
                    #region OWNERS

                    // Issued separately for each objective inside the ForEach, so n objectives
                    // mean n owner queries; ordering is non-primary first, then display name.
                    var owners = context.ObjectiveOwners.Join(context.ApplicationPermissions,
                        objectiveOwner => objectiveOwner.UserId,
                        applicationPermission => applicationPermission.UserId,
                        (objectiveOwner, applicationPermission) => new {objectiveOwner, applicationPermission})
                        .Where(output => output.objectiveOwner.ObjectiveId == item.Id)
                        .Select(output => new Owner
                        {
                            DisplayName = output.applicationPermission.DisplayName,
                            Email = output.applicationPermission.Email,
                            UserID = output.applicationPermission.UserId,
                            IsPrimary = output.objectiveOwner.IsPrimary
                        })
                        .OrderBy(x => x.IsPrimary)
                        .ThenBy(x => x.DisplayName).ToList();

                    tmp.Owners = owners;

                    #endregion

                    SetUserBaseMetaData(tmp, existingAppPermissions);
                    #endregion
                }
                returnval.Add(tmp);
            });


            return returnval;
        }

        /// <summary>
        /// Returns the non-deleted objectives of the period whose Parent component is one of
        /// ComponentIDs and that link to at least one of StandardIDs, each objective at most once.
        /// </summary>
        public async Task<IEnumerable<Objective>> GetAllObjectivesByComponents(GetAllObjectivesByComponents getAllObjectivesByComponents)
        {
            await using var context = new ApplicationContext(_connectionStringService);
            var returnval = new List<Objective>();
         
            var existingObjectives = context.Objectives.Where(r => r.EvaluationPeriodId == getAllObjectivesByComponents.EvaluationPeriodID && r.IsDeleted == false).ToList();
            var existingItemRelationships = context.ItemRelationships.Where(itemRelationship => itemRelationship.RelationshipType == ItemRelationshipTypeEnum.Parent.EnumToString()).ToList();
            // Objectives, Parent relationships and all components are read into memory; the joins
            // below run as LINQ to Objects, with context.ItemRelationships and
            // context.ObjectiveStandards enumerated in full as inner sequences.
            var existingComponents = context.Components.ToList();

            // Get any existing application permissions for finding display names.
            var existingAppPermissions = context.ApplicationPermissions.ToList();

            // Find any that match the component
            var results = existingComponents
                .Where(component => getAllObjectivesByComponents.ComponentIDs.Contains(component.Id))
                .GroupJoin(context.ItemRelationships,
                    component => component.Id,
                    itemRelationship => itemRelationship.SourceId,
                    (component, itemRelationship) => new { component, itemRelationship })
                .SelectMany(x => x.itemRelationship.DefaultIfEmpty(),
                    (component, itemRelationship) => new { component.component, itemRelationship = itemRelationship ?? new ItemRelationship() });

            // Every objective is left-joined to the component and relationship pairs on TargetId,
            // giving several rows for an objective with several matches and one row with a null
            // match for an objective with none.
            var filteredObjectives = existingObjectives
                .GroupJoin(results,
                objective => objective.Id,
                output => output.itemRelationship.TargetId,
                (objective, output) => new { objective, output })
                .SelectMany(x => x.output.DefaultIfEmpty(), (objective, output) => new { objective.objective, output });

            // Each row is left-joined to its standard links, giving one row per objective and
            // standard; an objective with no standard link gets an empty ObjectiveStandard instead
            // of null.
            var distinctFilteredObjectives = filteredObjectives.GroupJoin(context.ObjectiveStandards,
                filteredObjective => filteredObjective.objective.Id,
                objectiveStandard => objectiveStandard.ObjectiveId,
                (filteredObjective, objectiveStandard) => new { filteredObjective, objectiveStandard})
                .SelectMany(x => x.objectiveStandard.DefaultIfEmpty(),
                    (filteredObjective, objectiveStandard) => new { filteredObjective.filteredObjective.objective, objectiveStandard = objectiveStandard ?? new ObjectiveStandard() })
                .Where(x =>
                {
                    // Only objectives that are the target of a Parent relationship from one of the
                    // given components are kept.
                    var objectiveIsRelatedToStandard = existingItemRelationships.Any(itemRelationship => itemRelationship.TargetId == x.objective.Id && getAllObjectivesByComponents.ComponentIDs.Contains(itemRelationship.SourceId));

                    // We have to make sure there aren't any duplicates because objectives can be related to
                    // multiple standards or the same standard, and if we don't take this extra step, then the
                    // UI will display the same objective multiple times.
                    //
                    // If the UI didn't care about duplicates, then we would just use the "results" variable, but
                    // it does, and we don't want to push the deduping to the front-end, so that's why we do this.

                    if (!objectiveIsRelatedToStandard) return false;
                    // The Where is deferred, so this check runs while the foreach below fills
                    // returnval: the first accepted row for an objective is added there, and any
                    // later row for the same objective sees it and is rejected. For example,
                    // objective A linked to requested standards S1 and S2 yields two rows; the S1
                    // row is added and the S2 row is dropped.
                    var distinctObjectives = returnval.Distinct().Where(existingObjective => existingObjective.ID == x.objective.Id);
                    return !distinctObjectives.Any();
                });

            // Keeps only rows whose standard ID is in StandardIDs; because this test runs after
            // the duplicate check for each row, a row rejected here does not block a later row of
            // the same objective.
            distinctFilteredObjectives = distinctFilteredObjectives.Where(x => getAllObjectivesByComponents.StandardIDs.Any(relatedStandardID => relatedStandardID.Equals(x.objectiveStandard.StandardId)));

           

            // Enumerating the query drives all the deferred filtering above, and each accepted row
            // also costs one owner query.
            foreach (var item in distinctFilteredObjectives)
            {
                var tmp = _mapper.Map<Objective>(item.objective);

                #region POPULATE OBJECTIVE ITEM RELATED ASSETS

                #region OWNERS

                var owners = context.ObjectiveOwners.Join(context.ApplicationPermissions,
                        objectiveOwner => objectiveOwner.UserId,
                        applicationPermission => applicationPermission.UserId,
                        (objectiveOwner, applicationPermission) => new {objectiveOwner, applicationPermission})
                    .Where(output => output.objectiveOwner.ObjectiveId == item.objective.Id)
                    .Select(output => new Owner
                    {
                        DisplayName = output.applicationPermission.DisplayName,
                        Email = output.applicationPermission.Email,
                        UserID = output.applicationPermission.UserId,
                        IsPrimary = output.objectiveOwner.IsPrimary
                    })
                    .OrderBy(x => x.IsPrimary)
                    .ThenBy(x => x.DisplayName).ToList();

                tmp.Owners = owners;

                #endregion

                SetUserBaseMetaData(tmp, existingAppPermissions);

                #endregion

                returnval.Add(tmp);
            }

            return returnval;

        }

        public async Task<List<Owner>> GetAllObjectiveOwners(Guid evaluationPeriodID)
        {
            await using var context = new ApplicationContext(_connectionStringService);

            // objectiveIds stays an IQueryable, so EF Core folds it into the owner query as a
            // subquery instead of loading the IDs first.
            var objectiveIds = context.Objectives
                .Where(c => c.EvaluationPeriodId == evaluationPeriodID && c.IsDeleted == false)
                .Select(output => output.Id);

            // Distinct is translated to SQL over the projected columns, so a user owning several
            // objectives with the same primary flag appears once, while one who is primary on one
            // objective and non-primary on another appears twice.
            var returnList = context.ObjectiveOwners.Join(context.ApplicationPermissions,
                    objectiveOwner => objectiveOwner.UserId,
                    applicationPermission => applicationPermission.UserId,
                    (objectiveOwner, applicationPermission) => new { objectiveOwner, applicationPermission })
                .Where(output => objectiveIds.Contains(output.objectiveOwner.ObjectiveId))
                .Select(output => new Owner
                {
                    DisplayName = output.applicationPermission.DisplayName,
                    Email = output.applicationPermission.Email,
                    UserID = output.applicationPermission.UserId,
                    IsPrimary = output.objectiveOwner.IsPrimary
                })
                .Distinct()
                .OrderBy(x => x.IsPrimary)
                .ThenBy(x => x.DisplayName).ToList();

            return returnList;
        }

        public async Task<bool> HasRelatedItems(Guid id)
        {
            // Delegates to the base repository, passing the Objective item type to select which
            // relationships are checked.
            return await _baseRepository.HasRelatedItems(id, ItemTypeEnum.Objective);
        }

        #endregion
    }
}
