/*
 * Stores and reads audit Components, with their owners and relationships, through Entity Framework
 * contexts and raw Dapper SQL. Each public method opens its own ApplicationContext or
 * SqlConnection and disposes it before returning, so no state is shared between calls apart from
 * the injected services. Writes run inside a database transaction. They map domain objects to DTO
 * rows with AutoMapper, stamp the current user and a UTC time, and save. They then rebuild a
 * domain object with owner display names, notify the affected users and record an audit entry. The
 * admin content searches return flat joined rows, which ResolveDomainResult folds into one item
 * per ID before filtering them by owner.
 */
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
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using RelatedItemRow = GALBERIX.ISQM.Data.DTOModels.RelatedItemRow;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Repository for Component items. Every query and write is scoped to a context or connection
    /// created inside the method, so instances hold only injected services.
    /// </summary>
    public class ComponentRepository : IComponentRepository
    {
#region DI CTOR
        /// <summary>
        /// Used both to construct ApplicationContext instances and to get the raw connection string
        /// for the Dapper queries.
        /// </summary>
        private readonly IConnectionStringService _connectionStringService;
        /// <summary>
        /// Used here only by HasRelatedItems, which delegates to it.
        /// </summary>
        private readonly IBaseRepository _baseRepository;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        /// <summary>
        /// Used here only by UpdateComponent, to check base metadata before anything is changed.
        /// </summary>
        private readonly IValidationService _validationService;
        /// <summary>
        /// Receives Create, Update, SoftDelete, Delete and Restore entries, usually after the
        /// transaction has committed.
        /// </summary>
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        private readonly INotificationRepository _notificationRepository;

        public ComponentRepository(IConnectionStringService connectionStringService,
                          IMapper mapper,
                          IIdentityService identityService,
                          IValidationService validationService,
                          IAuditControlChangeRepository auditControlChangeRepository,
                          IBaseRepository baseRepository,
                          INotificationRepository notificationRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _identityService = identityService;
            _validationService = validationService;
            _auditControlChangeRepository = auditControlChangeRepository;
            _baseRepository = baseRepository;
            _notificationRepository = notificationRepository;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Folds the joined SQL rows into one domain row per item. The queries return one row per
        /// owner, so an item with three owners arrives as three rows sharing an ID. GroupBy keeps
        /// the first row of each ID for the base fields, and the loop then gathers every row with
        /// that ID into the item's Owners. For example, rows (A, owner Zoe) and (A, owner Ann)
        /// become one item A whose Owners are Ann then Zoe.
        /// </summary>
        private IEnumerable<Domain.AdminContentSearch.RelatedItemRow> ResolveDomainResult(IEnumerable<RelatedItemRow> dtoResult)
        {
            // Base fields such as Name and Description come only from the first row of each group;
            // the rows of one group are assumed to differ only in their owner columns.
            List<Domain.AdminContentSearch.RelatedItemRow> fullSet =
                dtoResult.GroupBy(x => x.ID)
                .Select(x => _mapper.Map<Domain.AdminContentSearch.RelatedItemRow>(x.First()))
                .ToList();

            foreach (var item in fullSet)
            {
                // Owners are sorted by display name alone, with no primary-first ordering, unlike
                // the EF owner lists elsewhere in this class.
                var output = dtoResult.Where(x => x.ID == item.ID)
                                      .Select(o => new Owner { UserID = o.OwnerID, IsPrimary = o.IsPrimary, DisplayName = o.DisplayName, Email = o.Email })
                                      .OrderBy(x => x.DisplayName);
                item.Owners = output;
            }

            //arrange final set by labelType + name;
            var joinedSet = fullSet
                            .OrderBy(x => x.TypeLabel)
                            .ThenBy(x => x.Name);

            return joinedSet;
        }

        /// <summary>
        /// Fills the creator and last-modifier display names by matching user IDs against an
        /// already loaded permission list, so it issues no query of its own. A user with no
        /// ApplicationPermission row shows as "Unknown".
        /// </summary>
        private void SetUserBaseMetaData(Domain.Component returnObj, List<DTOModels.ApplicationPermission> existingAppPermissions)
        {
            var userCreated = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.CreatedById);
            returnObj.CreatedByDisplayName = userCreated?.DisplayName ?? "Unknown";

            var userModified = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.LastModifiedById);
            returnObj.LastModifiedByDisplayName = userModified?.DisplayName ?? "Unknown";
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Create a Component.
        /// </summary>
        /// <param name="newComponent"></param>
        /// <returns></returns>
        public async Task<GALBERIX.ISQM.Domain.Component> CreateComponent(Domain.Create.NewComponent newComponent)
        {
            // A fresh context per call; everything below, including the owner re-query and
            // notifications, uses this one context.
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                await using (var transaction = await context.Database.BeginTransactionAsync())
                {
                    // All permissions are loaded before the insert, so that SetUserBaseMetaData
                    // can later resolve the creator's display name without another query.
                    var existingAppPermissions = context.ApplicationPermissions.ToList();

                    DTOModels.Component newDTO = _mapper.Map<DTOModels.Component>(newComponent);

                    var myUserID = await _identityService.GetMyUserID();
                    newDTO.Id = Guid.NewGuid();

                    // A Number of 0 means the caller left the number unset; the smallest free
                    // positive number in the evaluation period is then assigned instead.
                    if (newComponent.Number == 0)
                    {
                        // GetNextAvailableComponentNumber opens its own context, so it reads
                        // committed rows outside this transaction.
                        newDTO.Number = await GetNextAvailableComponentNumber(newComponent.EvaluationPeriodID);
                    }
                    else
                    {
                        newDTO.Number = newComponent.Number;
                    }

                    newDTO.CreatedById = myUserID;
                    newDTO.LastModifiedById = myUserID;

                    // Created and modified dates are the same UTC instant on a new row.
                    newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
                    newDTO.CreatedDate = newDTO.LastModifiedDate;

                    try
                    {
                        await context.Components.AddAsync(newDTO);
                        // The component row is saved before its owner rows are added. Both saves
                        // share the transaction, so a failure in the owner save also rolls back
                        // the component.
                        await context.SaveChangesAsync();

                        foreach (var newOwner in newComponent.Owners)
                            context.ComponentOwners.Add(new DTOModels.ComponentOwner { ComponentId = newDTO.Id, UserId = newOwner.UserID, IsPrimary = newOwner.IsPrimary });

                        await context.SaveChangesAsync();
                        await transaction.CommitAsync();
                    }
                    catch (Exception ex)
                    {
                        // The exception is traced and rethrown unchanged after rollback, so
                        // callers see the original error and no notification or audit is sent.
                        Trace.WriteLine(ex);
                        await transaction.RollbackAsync();
                        throw;
                    }

                    Domain.Component returnObj = _mapper.Map<Domain.Component>(newDTO);

                    // Owners are read back from the database after the commit. The inner join
                    // drops any owner whose user has no ApplicationPermission row. OrderBy on the
                    // boolean puts non-primary owners (false) before the primary owner (true).
                    var owners = context.ComponentOwners
                                      .Join(context.ApplicationPermissions,
                                            componentOwner => componentOwner.UserId,
                                            applicationPermission => applicationPermission.UserId,
                                            (componentOwner, applicationPermission) => new
                                            {
                                                componentOwner,
                                                applicationPermission
                                            })
                                      .Where(output => output.componentOwner.ComponentId == returnObj.ID)
                                      .Select(output => new Owner { DisplayName = output.applicationPermission.DisplayName, Email = output.applicationPermission.Email, UserID = output.applicationPermission.UserId, IsPrimary = output.componentOwner.IsPrimary })
                                      .OrderBy(x => x.IsPrimary)
                                      .ThenBy(x => x.DisplayName)
                                      .ToList();

                    returnObj.Owners = owners;

                    SetUserBaseMetaData(returnObj, existingAppPermissions);

                    // Only the owners that survived the join above are notified.
                    var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();
                    await _notificationRepository.CreateUserNotification(usersToNotify, returnObj, NotificationTypeEnum.Component, NotificationTriggerConditionEnum.Item_Created, null);

                    await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Create, returnObj);

                    return returnObj;
                }
            }
        }

        /// <summary>
        /// Batch create components
        /// </summary>
        /// <param name="newComponents"></param>
        /// <returns></returns>
        public async Task<IEnumerable<Domain.Component>> BatchCreateComponents(IEnumerable<Domain.Create.NewComponent> newComponents)
        {
            // Inserts each new component whose name is not already used in the evaluation period,
            // and returns the existing component for names that are. The output keeps input order,
            // and the whole batch is committed in one transaction.
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                await using (var transaction = await context.Database.BeginTransactionAsync())
                {
                    var components = new List<Domain.Component>();

                    // The evaluation period of the first input item is used for the name lookup,
                    // so the batch is expected to belong to one period. An empty input makes First
                    // throw before anything is written.
                    var existingComponents = await context.Components.Where(component => component.EvaluationPeriodId == newComponents.First().EvaluationPeriodID)
                                                                     .ToListAsync();

                    var existingAppPermissions = context.ApplicationPermissions.ToList();

                    var myUserID = await _identityService.GetMyUserID();

                    // Add the components
                    try
                    {
                        foreach (var newComponent in newComponents)
                        {
                            // Name matching uses string.Equals, an ordinal, case-sensitive
                            // comparison; for example, "Audit" and "audit" count as different
                            // names. A match adds the mapped existing component without changing
                            // or notifying anything.
                            if (existingComponents.Any(component => component.Name.Equals(newComponent.Name)))
                            {
                                var existingComponent = existingComponents.First(o => o.Name.Equals(newComponent.Name));
                                components.Add(_mapper.Map<Domain.Component>(existingComponent));
                            }
                            else
                            {
                                // Unlike CreateComponent, no Number is derived here; the DTO keeps
                                // whatever the mapper produced from the input.
                                DTOModels.Component newDTO = _mapper.Map<DTOModels.Component>(newComponent);
                                newDTO.Id = Guid.NewGuid();

                                newDTO.CreatedById = myUserID;
                                newDTO.LastModifiedById = myUserID;

                                newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
                                newDTO.CreatedDate = newDTO.LastModifiedDate;

                                context.Components.Add(newDTO);
                                foreach (var newOwner in newComponent.Owners)
                                    context.ComponentOwners.Add(new DTOModels.ComponentOwner { ComponentId = newDTO.Id, UserId = newOwner.UserID, IsPrimary = newOwner.IsPrimary });

                                // Saving once per new component keeps each insert inside the open
                                // transaction, so a later failure rolls back earlier items in the
                                // batch as well.
                                await context.SaveChangesAsync();

                                Domain.Component returnObj = _mapper.Map<Domain.Component>(newDTO);

                                // Owners are taken from the input and joined in memory with the
                                // permission list loaded above, rather than read back from the
                                // database. The inner join drops owners with no permission row,
                                // and non-primary owners come first.
                                var owners = newComponent.Owners
                                                         .Join(existingAppPermissions,
                                                               componentOwner => componentOwner.UserID,
                                                               applicationPermission => applicationPermission.UserId,
                                                               (componentOwner, applicationPermission) => new
                                                               {
                                                                   componentOwner,
                                                                   applicationPermission
                                                               })
                                                         .Select(output => new Owner { DisplayName = output.applicationPermission.DisplayName, Email = output.applicationPermission.Email, UserID = output.applicationPermission.UserId, IsPrimary = output.componentOwner.IsPrimary })
                                                         .OrderBy(x => x.IsPrimary)
                                                         .ThenBy(x => x.DisplayName)
                                                         .ToList();

                                returnObj.Owners = owners;

                                SetUserBaseMetaData(returnObj, existingAppPermissions);

                                var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();
                                // Notifications are sent synchronously for each new item before
                                // the transaction commits, so a rollback later in the batch does
                                // not withdraw those already sent.
                                _notificationRepository.CreateUserNotification(usersToNotify, returnObj, NotificationTypeEnum.Component, NotificationTriggerConditionEnum.Item_Created, null).Wait();

                                components.Add(returnObj);
                            }
                        }

                        await transaction.CommitAsync();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex);
                        await transaction.RollbackAsync();
                        throw;
                    }

                    // One audit batch covers every returned component, including existing ones
                    // that were matched by name rather than created.
                    await _auditControlChangeRepository.BatchLogEntityChanges(AuditChangeTypeEnum.Create, components);

                    return components;
                }
            }
        }

        /// <summary>
        /// Delete a component
        /// </summary>
        /// <param name="id"></param>
        /// <param name="softDelete"></param>
        /// <returns></returns>
        public async Task DeleteComponent(Guid id, bool softDelete = true)
        {
            // Soft delete only flags the row and keeps its owners and relationships. Hard delete
            // removes the owner rows, every relationship where the component is the source or the
            // target, and the row itself. Both then notify the former owners and write an audit
            // entry.
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                await using (var transaction = await context.Database.BeginTransactionAsync())
                {
                    DTOModels.Component existing;
                    DTOModels.Component existingUnmodified;
                    ICollection<DTOModels.ComponentOwner> existingOwners;

                    var myUserID = await _identityService.GetMyUserID();

                    // Owners are included so that they are available for removal and for the
                    // notification list after the component is gone.
                    existing = await context.Components
                                            .Include(component => component.ComponentOwners)
                                            .FirstOrDefaultAsync(component => component.Id == id);

                    if (existing.IsNull()) throw new NotFoundException();

                    // The mapped copy is passed to the audit log as the prior state next to the
                    // changed entity.
                    existingUnmodified = _mapper.Map<DTOModels.Component>(existing);

                    // The owner collection is captured before any removal so that the former
                    // owners can still be notified afterwards.
                    existingOwners = existing.ComponentOwners;

                    if (softDelete)
                    {
                        // Soft delete stamps the modifier and time as well as the flag, so it
                        // reads as a normal update of the row.
                        existing.LastModifiedById = await _identityService.GetMyUserID();
                        existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                        existing.IsDeleted = true;
                    }
                    else
                    {
                        context.ComponentOwners.RemoveRange(existingOwners);

                        // Relationships are matched on either end, which covers both items this
                        // component points to and items that point to it.
                        var existingRelatedItems = await context.ItemRelationships.Where(x => x.SourceId == id || x.TargetId == id).ToListAsync();
                        context.ItemRelationships.RemoveRange(existingRelatedItems);

                        context.Components.Remove(existing);
                        // After a hard delete, existing is null, so the notification and the audit
                        // entry below receive null as the current entity, while existingUnmodified
                        // still carries the removed state.
                        existing = null;
                    }

                    // Save and commit happen before notifying, so notifications and the audit
                    // entry are only produced once the delete is durable.
                    await context.SaveChangesAsync();
                    await transaction.CommitAsync();

                    var usersToNotify = existingOwners.Select(user => user.UserId).ToList();
                    await _notificationRepository.CreateUserNotification(usersToNotify, existing, NotificationTypeEnum.Component, NotificationTriggerConditionEnum.Item_Deleted, null);

                    await _auditControlChangeRepository.LogEntityChange(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
                }
            }
        }

        /// <summary>
        /// Restore a previously soft deleted component
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task RestoreComponent(Guid id)
        {
            // Clears the soft-delete flag and records a Restore audit entry. No notification is
            // sent, and the modifier fields are left as they were.
            await using (var context = new ApplicationContext(_connectionStringService))
            {
                // FindAsync looks up by primary key and does not filter on IsDeleted, so a row
                // that is already active is simply saved with the flag still false.
                var existing = await context.Components.FindAsync(id);
                var existingUnmodified = _mapper.Map<DTOModels.Component>(existing);

                if (existing == null) throw new NotFoundException();

                existing.IsDeleted = false;

                context.Components.Update(existing);
                // The audit entry is written before SaveChangesAsync, so it is recorded even if
                // that save then fails.
                await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Restore, existing, existingUnmodified);
                await context.SaveChangesAsync();

            }
        }

        /// <summary>
        /// Get a component.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<GALBERIX.ISQM.Domain.Component> GetComponent(Guid id)
        {
            // Loads one component with its owners, the items it points to, and the items that
            // point to it. IsDeleted is not checked, so soft-deleted components are returned too.
            GALBERIX.ISQM.Domain.Component returnObj = null;

            await using (var context = new ApplicationContext(_connectionStringService))
            {
                // A missing ID throws NotFoundException instead of returning null.
                var existing = await context.Components.FirstOrDefaultAsync(component => component.Id == id);

                if (existing.IsNull()) throw new NotFoundException();

                returnObj = _mapper.Map<Domain.Component>(existing);

                // OrderByDescending on IsPrimary puts the primary owner first, then the others by
                // display name; owners without a permission row are excluded by the join.
                returnObj.Owners = context.ComponentOwners
                                          .Join(context.ApplicationPermissions,
                                                componentOwner => componentOwner.UserId,
                                                applicationPermission => applicationPermission.UserId,
                                                (componentOwner, applicationPermission) => new
                                                {
                                                    componentOwner,
                                                    applicationPermission
                                                })
                                          .Where(output => output.componentOwner.ComponentId == returnObj.ID)
                                          .Select(output => new Owner { DisplayName = output.applicationPermission.DisplayName, Email = output.applicationPermission.Email, UserID = output.applicationPermission.UserId, IsPrimary = output.componentOwner.IsPrimary })
                                          .OrderByDescending(x => x.IsPrimary)
                                          .ThenBy(x => x.DisplayName)
                                          .ToList();

                // Related items are relationships where this component is the source; parent
                // items, below, are those where it is the target. ItemType is the stored target or
                // source type.
                returnObj.RelatedItems = context.ItemRelationships
                                          .Join(context.RelationshipTypes,
                                                r => r.RelationshipType,
                                                rt => rt.Id,
                                                (r, rt) => new
                                                {
                                                    r,
                                                    rt
                                                })
                                            .Where(output => output.r.SourceId == returnObj.ID)
                                            .Select(output => new RelatedItem { ItemRelationshipID = output.r.Id, ItemID = output.r.TargetId, ItemTypeID = output.r.TargetType, ItemType = output.r.TargetType, Name = output.r.Name, Number = output.r.Number, RelationshipDescriptionID = output.r.RelationshipDescription, RelationshipType = output.r.RelationshipType, RelationshipTypeDescription = output.rt.Description })
                                            .ToList();

                // This is an inner join on RelationshipDescription, so a relationship whose
                // description ID has no matching row is left out of ParentItems.
                returnObj.ParentItems = context.ItemRelationships
                                                .Join(context.RelationshipDescriptions,
                                                r => r.RelationshipDescription,
                                                rd => rd.ID,
                                                (r, rd) => new
                                                {
                                                    r,
                                                    rd
                                                })
                                                .Where(output => output.r.TargetId == returnObj.ID)
                                                .Select(output => new ParentItem { ItemRelationshipID = output.r.Id, ItemID = output.r.SourceId, ItemTypeID = output.r.SourceType, ItemType = output.r.SourceType, Name = output.r.Name, Number = output.r.Number, RelationshipDescriptionID = output.r.RelationshipDescription, RelationshipType = output.r.RelationshipType, RelationshipDescription = output.rd.Description })
                                                .ToList();
            }

            return returnObj;
        }

        /// <summary>
        /// Updates a component.
        /// </summary>
        /// <param name="updated"></param>
        /// <returns></returns>
        public async Task UpdateComponent(GALBERIX.ISQM.Domain.Update.UpdateComponent updated)
        {
            // Replaces the name, description, number, deleted flag and the whole owner set in one
            // transaction. It then sends an owner-change notification if the set of owners or
            // primary flags differs, and always sends an update notification and writes an audit
            // entry.
            await using (var context = new ApplicationContext(_connectionStringService))
            {

                await using (var transaction = await context.Database.BeginTransactionAsync())
                {
                    DTOModels.Component existing;
                    DTOModels.Component existingUnmodified;
                    bool ownershipChanged = false;
                    GALBERIX.ISQM.Domain.Component returnObj;

                    existing = await context.Components
                                            .Include(component => component.ComponentOwners)
                                            .FirstOrDefaultAsync(component => component.Id == updated.ID);

                    if (existing.IsNull()) throw new NotFoundException();

                    //validations
                    if (updated.Owners.Any(updatedOwner => !existing.ComponentOwners.Any(existingOwner => existingOwner.UserId.Equals(updatedOwner.UserID) && existingOwner.IsPrimary == updatedOwner.IsPrimary))
                        || existing.ComponentOwners.Any(existingOwner => !updated.Owners.Any(updatedOwner => updatedOwner.UserID.Equals(existingOwner.UserId))))
                    {
                        ownershipChanged = true;
                    }

                    existingUnmodified = _mapper.Map<DTOModels.Component>(existing);

                    // Validation runs before any owner rows are removed or fields assigned.
                    _validationService.ValidateBaseMetadata(updated, _mapper.Map<Domain.Component>(existing));

                    var returnold = _mapper.Map<Domain.Component>(existingUnmodified);
                    // The previous owner list is built in memory from the unmodified copy before
                    // the owner rows are deleted, so the owner-change notification can show the
                    // old state. Sorting by IsPrimary == false puts the primary owner first.
                    var owners = existingUnmodified.ComponentOwners
                                      .Join(
                                        context.ApplicationPermissions,
                                        owner => owner.UserId,
                                        applicationPermission => applicationPermission.UserId,
                                        (owner, applicationPermission) => new
                                        {
                                            owner,
                                            applicationPermission
                                        })
                                      .Where(output => output.owner.ComponentId == existingUnmodified.Id)
                                      .Select(output => new Owner { DisplayName = output.applicationPermission.DisplayName, Email = output.applicationPermission.Email, UserID = output.applicationPermission.UserId, IsPrimary = output.owner.IsPrimary })
                                       .OrderBy(owner => owner.IsPrimary == false)
                                       .ThenBy(owner => owner.DisplayName)
                                       .ToList();
                    returnold.Owners = owners;
                    var existingOwners = existing.ComponentOwners;
                    // Old owners are deleted and saved before the new ones are added, so re-adding
                    // the same user with a different primary flag does not collide with the row
                    // being removed.
                    context.ComponentOwners.RemoveRange(existingOwners);
                    await context.SaveChangesAsync();

                    foreach (var updatedOwner in updated.Owners)
                        await context.ComponentOwners.AddAsync(new DTOModels.ComponentOwner { ComponentId = updated.ID, UserId = updatedOwner.UserID, IsPrimary = updatedOwner.IsPrimary });

                    existing.Name = updated.Name;
                    existing.Description = updated.Description;
                    existing.Number = updated.Number;
                    existing.LastModifiedById = await _identityService.GetMyUserID();
                    existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                    existing.IsDeleted = updated.IsDeleted;

                    context.Components.Update(existing);

                    await context.SaveChangesAsync();
                    await transaction.CommitAsync();

                    returnObj = _mapper.Map<Domain.Component>(existing);
                    // Owners are re-read after the commit, so the returned object reflects what
                    // was stored; the primary owner comes first.
                    owners = context.ComponentOwners
                                      .Join(
                                        context.ApplicationPermissions,
                                        owner => owner.UserId,
                                        applicationPermission => applicationPermission.UserId,
                                        (owner, applicationPermission) => new
                                        {
                                            owner,
                                            applicationPermission
                                        })
                                      .Where(output => output.owner.ComponentId == existingUnmodified.Id)
                                      .Select(output => new Owner { DisplayName = output.applicationPermission.DisplayName, Email = output.applicationPermission.Email, UserID = output.applicationPermission.UserId, IsPrimary = output.owner.IsPrimary })
                                      .OrderByDescending(owner => owner.IsPrimary)
                                      .ThenBy(owner => owner.DisplayName)
                                      .ToList();

                    returnObj.Owners = owners;

                    var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();

                    if (ownershipChanged)
                    {
                        // On an ownership change, both the new owners and the removed owners are
                        // notified. Union already removes duplicate IDs, so a user who is in both
                        // lists gets one notification.
                        var usersToNotifyModified = usersToNotify.Union(returnold.Owners.Select(owner => owner.UserID).ToList()).Distinct().ToList();
                        await _notificationRepository.CreateUserNotification(usersToNotifyModified, returnObj, NotificationTypeEnum.Component, NotificationTriggerConditionEnum.Item_OwnerChange, returnold);
                    }

                    // Current owners are always told of the update, whether or not ownership
                    // changed.
                    await _notificationRepository.CreateUserNotification(usersToNotify, returnObj, NotificationTypeEnum.Component, NotificationTriggerConditionEnum.Item_Updated, null);

                    // The audit entry compares the saved entity with the copy taken before any
                    // change.
                    await _auditControlChangeRepository.LogEntityChange(AuditChangeTypeEnum.Update, existing, existingUnmodified);
                }
            }
        }

        /// <summary>
        /// Returns the ID and name of non-deleted components in one evaluation period, sorted by
        /// name. A null searchString matches every name. Otherwise the value is used inside a LIKE
        /// pattern, so % and _ in the input act as wildcards.
        /// </summary>
        public async Task<IEnumerable<Domain.AdminContentSearch.ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString)
        {
            await using (var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString()))
            {
                var parameters = new
                {
                    name = searchString,
                    evaluationPeriodID = evaluationPeriodID
                };

                // Dapper binds the anonymous object's properties to the @-parameters, and maps the
                // ItemID and Name columns onto ListItem by name.
                var output = await connection.QueryAsync<GALBERIX.ISQM.Domain.AdminContentSearch.ListItem>
                (@"
                select ID as ItemID, Name 
                from Component
                    where (@name IS NULL OR Name like '%' + @name + '%')
                        and EvaluationPeriodID = @EvaluationPeriodID
                        and IsDeleted = 0
                order by Name asc
             ", parameters, commandType: CommandType.Text);
                return output;
            }
        }

        /// <summary>
        /// Returns the component itself plus the Processes, Objectives and Requirements it is the
        /// source of through 'Parent' relationships, and the Findings that point to it through
        /// 'Related' relationships. Each item carries its owners and can be filtered to a given
        /// primary owner and/or non-primary owner.
        /// </summary>
        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using (var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString()))
            {
                var parameters = new
                {
                    itemID = itemID
                };

                // Each branch yields one row per owner. The join to ApplicationPermission after
                // the left join drops rows with no owner, so ownerless items never appear. UNION
                // removes rows that are identical in every column. Finding rows always report
                // IsPrimary as 0, so a primaryOwnerID filter never matches a Finding.
                var dtoResult = await connection.QueryAsync<RelatedItemRow>
                (@"
                select c.ID, 'Component' as TypeLabel, 'Component' as Type, Name, Description, co.UserID as OwnerID, co.IsPrimary, ap.DisplayName, ap.Email, c.LastModifiedDate as LastActivityDateTime
                from Component c
	                left join ComponentOwner co on c.ID = co.ComponentID
	                join ApplicationPermission ap on co.UserID = ap.UserId
                where c.ID = @itemID
                    and c.IsDeleted = 0

                union

                select p.ID, 'Process' as TypeLabel, 'Process' as Type, p.Name, p.Description, po.UserID as OwnerID, po.IsPrimary, ap.DisplayName, ap.Email, p.LastModifiedDate as LastActivityDateTime
                from Process p
	                left join ProcessOwner po on p.ID = po.ProcessID
	                join ApplicationPermission ap on po.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.TargetID = p.ID and ir.RelationshipType = 'Parent'
                where p.IsDeleted = 0 
	                and ir.SourceID = @itemID

                union

                select o.ID, 'Objective' as TypeLabel, 'Objective' as Type, o.Name, o.Description, oo.UserID as OwnerID, oo.IsPrimary, ap.DisplayName, ap.Email, o.LastModifiedDate as LastActivityDateTime
                from Objective o
	                left join ObjectiveOwner oo on o.ID = oo.ObjectiveID
	                join ApplicationPermission ap on oo.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.TargetID = o.ID and ir.RelationshipType = 'Parent'
                where o.IsDeleted = 0 
	                and ir.SourceID = @itemID

                union

                select r.ID, 'Requirement' as TypeLabel, 'Requirement' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                from Requirement r
	                left join RequirementOwner ro on r.ID = ro.RequirementID
	                join ApplicationPermission ap on ro.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.TargetID = r.ID and ir.RelationshipType = 'Parent'
                where r.IsDeleted = 0 
	                and ir.SourceID = @itemID

                union

                select f.ID, 'Finding' as TypeLabel, 'Finding' as Type, f.Name, f.Description, fo.UserID as OwnerID, 0 as IsPrimary, ap.DisplayName, ap.Email, f.LastModifiedDate as LastActivityDateTime
                from Finding f
	                left join FindingOwner fo on f.ID = fo.FindingID
	                join ApplicationPermission ap on fo.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.SourceID = f.ID and ir.RelationshipType = 'Related'
                where f.IsDeleted = 0 
	                and ir.TargetID = @itemID
            ", parameters, commandType: CommandType.Text);

                IEnumerable<GALBERIX.ISQM.Domain.AdminContentSearch.RelatedItemRow> fullSet = ResolveDomainResult(dtoResult);
                //filter down to primary owner, & owner
                fullSet = fullSet.Where(f => f.Owners.Any(o => ((primaryOwnerID.HasValue ? (primaryOwnerID.HasValue && o.UserID == primaryOwnerID) && o.IsPrimary : true))) &
                                        f.Owners.Any(o => ((ownerID.HasValue ? (ownerID.HasValue && o.UserID == ownerID) && !o.IsPrimary : true))));

                // ToList evaluates the filter before the connection is disposed, so the caller
                // receives a materialized list.
                return fullSet.ToList();
            }
        }

        /// <summary>
        /// Lists every non-deleted component in an evaluation period with its owners. It applies
        /// the same primary-owner and owner filters as GetAdminContentRelatedItems and returns the
        /// items ordered by name.
        /// </summary>
        public async Task<IEnumerable<Domain.AdminContentSearch.RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID)
        {
            await using (var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString()))
            {
                var parameters = new
                {
                    evaluationPeriodID = evaluationPeriodID
                };

                // The SQL ORDER BY c.ID does not decide the final order, because
                // ResolveDomainResult re-sorts by TypeLabel and then Name.
                var dtoResult = await connection.QueryAsync<RelatedItemRow>
                (@"
				select c.ID, 'Component' as TypeLabel, 'Component' as Type, Name, c.Description, co.UserID as OwnerID, co.IsPrimary, ap.DisplayName, ap.Email, c.LastModifiedDate as LastActivityDateTime
                from Component c
					left join ComponentOwner co on c.ID = co.ComponentID
					join ApplicationPermission ap on co.UserID = ap.UserId
                where EvaluationPeriodID = @evaluationPeriodID
                    and c.IsDeleted = 0
				order by c.ID
             ", parameters, commandType: CommandType.Text);

                IEnumerable<Domain.AdminContentSearch.RelatedItemRow> fullSet = ResolveDomainResult(dtoResult);
                //filter down to primary owner, & owner
                fullSet = fullSet.Where(f => f.Owners.Any(o => ((primaryOwnerID.HasValue ? (primaryOwnerID.HasValue && o.UserID == primaryOwnerID) && o.IsPrimary : true))) &
                                        f.Owners.Any(o => ((ownerID.HasValue ? (ownerID.HasValue && o.UserID == ownerID) && !o.IsPrimary : true))));

                return fullSet.ToList();
            }
        }

        /// <summary>
        /// Returns the smallest positive integer not used by a non-deleted component in the period.
        /// For existing numbers {1, 2, 4} it returns 3, and with none it returns 1. Numbers of
        /// soft-deleted components count as free and can be handed out again.
        /// </summary>
        public async Task<int> GetNextAvailableComponentNumber(Guid evaluationPeriodID)
        {
            int output;

            await using (var context = new ApplicationContext(_connectionStringService))
            {
                // The numbers are loaded once into memory, and the loop below counts upward from 1
                // until it finds a gap.
                var existingNumbers = context.Components.Where(r => r.EvaluationPeriodId == evaluationPeriodID && r.IsDeleted == false).Select(r => r.Number).ToList();
                output = 1;

                while (true)
                {
                    if (existingNumbers.Any(x => x.Equals(output)))
                    {
                        output++;
                    }
                    else
                    {
                        return output;
                    }
                }
            }
        }

        /// <summary>
        /// Returns list of components by evaluation period.
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        public async Task<List<Domain.Component>> GetAllComponents(Guid evaluationPeriodID, bool isTrimmed = false)
        {
            // Returns the period's non-deleted components ordered by Number. When isTrimmed is
            // true, owners and user display names are skipped and left as the mapper produced
            // them, which saves one owner query per component.
            var returnval = new List<Domain.Component>();

            await using (var context = new ApplicationContext(_connectionStringService))
            {
                var existing = context.Components
                                      .Where(r => r.EvaluationPeriodId == evaluationPeriodID && r.IsDeleted == false)
                                      .OrderBy(r => r.Number)
                                      .ToList();

                // Loaded once and reused for every component's created-by and modified-by names.
                var existingAppPermissions = context.ApplicationPermissions.ToList();

                existing.ForEach(item =>
                {
                    Domain.Component returnObj = _mapper.Map<Domain.Component>(item);

                    if (!isTrimmed)
                    {
                        // One owner query runs per component. Non-primary owners sort before the
                        // primary owner here, the reverse of GetComponent.
                        var owners = context.ComponentOwners
                                          .Join(context.ApplicationPermissions,
                                                componentOwner => componentOwner.UserId,
                                                applicationPermission => applicationPermission.UserId,
                                                (componentOwner, applicationPermission) => new
                                                {
                                                    componentOwner,
                                                    applicationPermission
                                                })
                                          .Where(output => output.componentOwner.ComponentId == returnObj.ID)
                                          .Select(output => new Owner { DisplayName = output.applicationPermission.DisplayName, Email = output.applicationPermission.Email, UserID = output.applicationPermission.UserId, IsPrimary = output.componentOwner.IsPrimary })
                                          .OrderBy(x => x.IsPrimary)
                                          .ThenBy(x => x.DisplayName)
                                          .ToList();

                        returnObj.Owners = owners;

                        SetUserBaseMetaData(returnObj, existingAppPermissions);
                    }

                    returnval.Add(returnObj);
                });
            }

            return returnval;
        }

        /// <summary>
        /// Returns the owners of all non-deleted components in a period, each with the primary flag
        /// they hold on some component. A user who is primary on one component and not on another
        /// appears twice, because IsPrimary differs between the two entries.
        /// </summary>
        public async Task<List<Owner>> GetAllComponentOwners(Guid evaluationPeriodID)
        {
            IQueryable<Guid> componentIds;
            List<Owner> returnval;

            await using (var context = new ApplicationContext(_connectionStringService))
            {
                // componentIds stays an IQueryable, so Contains below is composed into the owner
                // query as a subquery instead of loading the IDs first.
                componentIds = context.Components.Where(c => c.EvaluationPeriodId == evaluationPeriodID && !c.IsDeleted).Select(output => output.Id);
                returnval = context.ComponentOwners
                                          .Join(context.ApplicationPermissions,
                                                componentOwner => componentOwner.UserId,
                                                applicationPermission => applicationPermission.UserId,
                                                (componentOwner, applicationPermission) => new
                                                {
                                                    componentOwner,
                                                    applicationPermission
                                                })
                                          .Where(output => componentIds.Contains(output.componentOwner.ComponentId))
                                          .Select(output => new Owner { DisplayName = output.applicationPermission.DisplayName, Email = output.applicationPermission.Email, UserID = output.applicationPermission.UserId, IsPrimary = output.componentOwner.IsPrimary })
                                          .Distinct()
                                          .OrderBy(x => x.IsPrimary)
                                          .ThenBy(x => x.DisplayName)
                                          .ToList();
            }
            return returnval;
        }
        #endregion

        /// <summary>
        /// Delegates to the base repository with the Component item type.
        /// </summary>
        public async Task<bool> HasRelatedItems(Guid id)
        {
            return await _baseRepository.HasRelatedItems(id, ItemTypeEnum.Component);
        }
    }
}
