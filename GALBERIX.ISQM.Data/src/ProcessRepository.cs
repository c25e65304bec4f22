/*
 * Stores and reads processes, together with their owners, parent-component links and identifiers.
 * Each call builds its own Entity Framework context from the connection string service, and Dapper
 * runs the raw SQL used by the admin searches. Create, delete and update open a transaction,
 * change Process, ProcessOwner and ItemRelationship rows, commit, and then write an audit entry
 * through the audit repository; create and delete also notify the owners. The read methods map DTO
 * rows to domain processes with AutoMapper. They attach owners by joining ProcessOwner to
 * ApplicationPermission and fill in the creator and modifier display names from a permission list
 * loaded earlier in the same call.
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
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Every public method that touches the database opens and disposes its own ApplicationContext
    /// or SqlConnection inside the call. Because of this, no tracked entity or open connection
    /// carries over from one call to the next.
    /// </summary>
    public class ProcessRepository : IProcessRepository
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IIdentityService _identityService;
        private readonly IValidationService _validationService;
        /// <summary>
        /// Supplies the format string stored under "IdentifierPrefix:Process". That string is
        /// formatted with a counter as argument {0} to build process identifiers, both for single
        /// lookups and for batch creation.
        /// </summary>
        private readonly IConfiguration _config;
        /// <summary>
        /// Receives the audit entries for create, batch create, delete, soft delete, restore and
        /// update. Most of these are written only after the transaction commits.
        /// </summary>
        private readonly IAuditControlChangeRepository _auditControlChangeRepository;
        /// <summary>
        /// Used only by HasRelatedItems, which hands the check over to it with the Process item
        /// type.
        /// </summary>
        private readonly IBaseRepository _baseRepository;
        /// <summary>
        /// Sends owner notifications when a process is created or deleted.
        /// </summary>
        private readonly INotificationRepository _notificationRepository;
        public ProcessRepository(IConnectionStringService connectionStringService, IMapper mapper,
            IIdentityService identityService, IValidationService validationService, IConfiguration config, IAuditControlChangeRepository auditControlChangeRepository, IBaseRepository baseRepository,
            INotificationRepository notificationRepository)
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




        /// <summary>
        /// Collapses the flat rows from the admin-content SQL into one RelatedItemRow per item ID,
        /// with all of that item's owners attached. The SQL returns one row per item-owner pair.
        /// Example: rows (A, owner X), (A, owner Y), (B, owner Z) become item A with owners X and
        /// Y, and item B with owner Z. All fields other than the owners come from the first row of
        /// each ID's group.
        /// </summary>
        private IEnumerable<GALBERIX.ISQM.Domain.AdminContentSearch.RelatedItemRow> ResolveDomainResult(IEnumerable<DTOModels.RelatedItemRow> dtoResult)
        {
            //setup the object that will be returned
            IEnumerable<GALBERIX.ISQM.Domain.AdminContentSearch.RelatedItemRow> fullSet = dtoResult.GroupBy(x => x.ID).Select(x => _mapper.Map<GALBERIX.ISQM.Domain.AdminContentSearch.RelatedItemRow>(x.First())).ToList();

            //enumerate over the results that were returned from the database and update the return object with the owners info
            //when it finds more than one owner for an item
            foreach (var item in fullSet)
            {
                // Owners are gathered from every row that carries the item's ID, not only from the
                // first row, and are sorted by display name. The query is not materialised, so it
                // runs again over dtoResult whenever Owners is enumerated.
                var owners = dtoResult.Where(x => x.ID == item.ID).Select(o => new GALBERIX.ISQM.Domain.Owner { UserID = o.OwnerID, IsPrimary = o.IsPrimary, DisplayName = o.DisplayName, Email = o.Email }).OrderBy(x => x.DisplayName);
                item.Owners = owners;
            }

            // Items are ordered by type label and then by name. In the related-items search this
            // puts components first, then processes, then risks.
            fullSet = fullSet.OrderBy(x => x.TypeLabel).ThenBy(x => x.Name);
            return fullSet;
        }

        /// <summary>
        /// Looks up the creator and last-modifier display names in a permission list that was
        /// already loaded, so no further query is needed. A user ID with no matching permission
        /// entry gets the name "Unknown".
        /// </summary>
        private void SetUserBaseMetaData(Domain.Process returnObj, List<GALBERIX.ISQM.Data.DTOModels.ApplicationPermission> existingAppPermissions)
        {
            var creator = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.CreatedById);
            returnObj.CreatedByDisplayName = creator?.DisplayName ?? "Unknown";

            var modifier = existingAppPermissions.FirstOrDefault(x => x.UserId == returnObj.LastModifiedById);
            returnObj.LastModifiedByDisplayName = modifier?.DisplayName ?? "Unknown";

        }



        public async Task<GALBERIX.ISQM.Domain.Process> CreateProcess(NewProcess newProcess)
        {
            using (var context = new ApplicationContext(_connectionStringService))
            using (var transaction = await context.Database.BeginTransactionAsync())
            {
                // Permissions are loaded before the transaction work so that SetUserBaseMetaData
                // can resolve the creator and modifier names at the end without another query.
                var existingAppPermissions = context.ApplicationPermissions.ToList();
                Guid myUserID = await _identityService.GetMyUserID();
                var process = _mapper.Map<DTOModels.Process>(newProcess);
                // The ID is generated here rather than by the database, so the owner rows and the
                // relationship row can reference it before anything is saved. The created and
                // modified fields get the same UTC instant and the current user.
                process.Id = Guid.NewGuid();
                process.CreatedById = myUserID;
                process.LastModifiedById = myUserID;
                process.LastModifiedDate = DateTime.Now.ToUniversalTime();
                process.CreatedDate = process.LastModifiedDate;
                try
                {
                    // The process row is written by its own save before the owner and relationship
                    // rows are added. Both saves run inside the one transaction, so if the second
                    // save fails the first is rolled back as well.
                    await context.Processes.AddAsync(process);
                    await context.SaveChangesAsync();
                    foreach (var owner in newProcess.Owners)
                        context.ProcessOwners.Add(new DTOModels.ProcessOwner
                        {
                            ProcessId = process.Id,
                            UserId = owner.UserID,
                            IsPrimary = owner.IsPrimary
                        });
                    // Places the new process under its component by adding a Parent relationship
                    // with the component as source and the process as target. GetProcess and
                    // UpdateProcess look for exactly this shape.
                    context.ItemRelationships.Add(new DTOModels.ItemRelationship
                    {
                        Id = Guid.NewGuid(),
                        SourceId = newProcess.ComponentID,
                        SourceType = ItemTypeEnum.Component.EnumToString(),
                        TargetId = process.Id,
                        TargetType = ItemTypeEnum.Process.EnumToString(),
                        RelationshipType = ItemRelationshipTypeEnum.Parent.EnumToString()
                    });
                    await context.SaveChangesAsync();
                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    // Any failure is traced, rolled back and rethrown unchanged. The owner lookup,
                    // notification and audit below therefore run only after a successful commit.
                    System.Diagnostics.Trace.WriteLine(ex);
                    await transaction.RollbackAsync();
                    throw;
                }
                var returnObj = _mapper.Map<Domain.Process>(process);
                // Owners are read back from the database and inner-joined to
                // ApplicationPermission, so an owner with no permission entry is left out.
                // Ordering by IsPrimary puts non-primary owners (false) before the primary owner
                // (true), and ties are broken by display name.
                var owners = context.ProcessOwners
                      .Join(context.ApplicationPermissions,
                     processOwner => processOwner.UserId,
                     applicationPermission => applicationPermission.UserId,
                     (processOwner, applicationPermission) => new
                     {
                         processOwner = processOwner,
                         applicationPermission = applicationPermission
                     })
                      .Where(output => output.processOwner.ProcessId == returnObj.ID)
                      .Select(output => new GALBERIX.ISQM.Domain.Owner
                      {
                          DisplayName = output.applicationPermission.DisplayName,
                          Email = output.applicationPermission.Email,
                          UserID = output.applicationPermission.UserId,
                          IsPrimary = output.processOwner.IsPrimary

                      })
                      .OrderBy(x => x.IsPrimary)
                                    .ThenBy(x => x.DisplayName)
                      .ToList();
                returnObj.Owners = owners;

                SetUserBaseMetaData(returnObj, existingAppPermissions);

                /* AMS-733 Create Notification for Owner (the new owner) */
                var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();
                // Every owner left in the returned list is notified that the item was created.
                await _notificationRepository.CreateUserNotification(
                    usersToNotify,
                    returnObj,
                    Domain.NotificationTypeEnum.Process,
                    Domain.NotificationTriggerConditionEnum.Item_Created);

                // A create has no earlier state, so null is passed as the previous value.
                await _auditControlChangeRepository.LogEntityChange<Domain.Process>(Domain.AuditChangeTypeEnum.Create, returnObj, null);

                return returnObj;
            }
        }

        public async Task<IEnumerable<Domain.Process>> BatchCreateProcesses(IEnumerable<NewProcess> newProcesses)
        {
            using (var context = new ApplicationContext(_connectionStringService))
            using (var transaction = await context.Database.BeginTransactionAsync())
            {
                // Permissions are loaded once for the whole batch. They serve both the in-memory
                // owner join and the display-name lookup for every created process.
                var existingAppPermissions = context.ApplicationPermissions.ToList();
                Guid myUserID = await _identityService.GetMyUserID();
                var processes = new List<Domain.Process>();

                //query the database for existing processes based on the first Evaluation Period provided, all of the processes will be created for the same evaluation period so 
                //this method will be more efficient then querying it for each request.  This method will only be called at the onboarding process.
                var existingProcesses = await context.Processes
                        .Where(process => process.EvaluationPeriodId == newProcesses.First().EvaluationPeriodID)
                        .ToListAsync();

                // Only identifiers held by non-deleted processes count as taken, so an identifier
                // of a soft-deleted process can be handed out again. This list grows as the batch
                // assigns new identifiers.
                var foundIdentifiers = context.Processes
                                    .Where(process => process.EvaluationPeriodId == newProcesses.First().EvaluationPeriodID && process.IsDeleted == false)
                                    .Select(r => r.Identifier)
                                    .ToList();

                // The counter starts at 1 and is passed by ref to ResolveIdentifierForBatchAdd, so
                // it keeps advancing across loop iterations. nextIdentifier is formatted only
                // once, for 1, and is reused as the first candidate on every call.
                int identifierCounter = 1;
                var nextIdentifier = string.Format(_config["IdentifierPrefix:Process"], identifierCounter.ToString());

                try
                {
                    foreach (NewProcess newProcess in newProcesses)
                    {
                        // If a requested name equals an existing process's name (ordinal,
                        // case-sensitive), nothing is created for it. The stored process is mapped
                        // and returned instead, with no new identifier, owners or notification.
                        if (existingProcesses.Any(existingProcess => existingProcess.Name.Equals(newProcess.Name)))
                        {
                            var existingProcess = existingProcesses.First(o => o.Name.Equals(newProcess.Name));
                            processes.Add(_mapper.Map<Domain.Process>(existingProcess));
                        }
                        else
                        {
                            var newDTO = _mapper.Map<DTOModels.Process>(newProcess);

                            newDTO.Id = Guid.NewGuid();
                            // Gives the process the lowest free identifier not already taken in
                            // the period or earlier in this batch.
                            newDTO.Identifier = ResolveIdentifierForBatchAdd(foundIdentifiers, nextIdentifier, ref identifierCounter);
                            newDTO.CreatedById = myUserID;
                            newDTO.LastModifiedById = myUserID;
                            newDTO.LastModifiedDate = DateTime.Now.ToUniversalTime();
                            newDTO.CreatedDate = newDTO.LastModifiedDate;
                            context.Processes.Add(newDTO);

                            foreach (var owner in newProcess.Owners)
                                context.ProcessOwners.Add(new DTOModels.ProcessOwner
                                {
                                    ProcessId = newDTO.Id,
                                    UserId = owner.UserID,
                                    IsPrimary = owner.IsPrimary
                                });
                            context.ItemRelationships.Add(new DTOModels.ItemRelationship
                            {
                                Id = Guid.NewGuid(),
                                SourceId = newProcess.ComponentID,
                                SourceType = ItemTypeEnum.Component.EnumToString(),
                                TargetId = newDTO.Id,
                                TargetType = ItemTypeEnum.Process.EnumToString(),
                                RelationshipType = ItemRelationshipTypeEnum.Parent.EnumToString()
                            });

                            // Each new process is saved on its own inside the shared transaction.
                            // A failure on any item rolls back every process of the batch,
                            // including those already saved.
                            await context.SaveChangesAsync();
                            var returnObj = _mapper.Map<Domain.Process>(newDTO);
                            // Owners here come from the request, joined in memory to the
                            // permission list loaded at the start, rather than being read back
                            // from the database. Requested owners without a permission entry drop
                            // out. As elsewhere, non-primary owners come first.
                            var owners = newProcess.Owners
                                          .Join(existingAppPermissions,
                                         processOwner => processOwner.UserID,
                                         applicationPermission => applicationPermission.UserId,
                                         (processOwner, applicationPermission) => new
                                         {
                                             processOwner = processOwner,
                                             applicationPermission = applicationPermission
                                         })
                                          .Select(output => new GALBERIX.ISQM.Domain.Owner
                                          {
                                              DisplayName = output.applicationPermission.DisplayName,
                                              Email = output.applicationPermission.Email,
                                              UserID = output.applicationPermission.UserId,
                                              IsPrimary = output.processOwner.IsPrimary
                                          })
                                          .OrderBy(x => x.IsPrimary)
                                        .ThenBy(x => x.DisplayName)
                                          .ToList();
                            returnObj.Owners = owners;

                            SetUserBaseMetaData(returnObj, existingAppPermissions);

                            /* AMS-733 Create Notification for Owner (the new owner) */
                            var usersToNotify = returnObj.Owners.Select(user => user.UserID).ToList();
                            // The notification is waited on synchronously inside the loop, before
                            // the transaction commits.
                            _notificationRepository.CreateUserNotification(
                                usersToNotify,
                                returnObj,
                                Domain.NotificationTypeEnum.Process,
                                Domain.NotificationTriggerConditionEnum.Item_Created).Wait();

                            processes.Add(returnObj);
                        }

                    }
                    // The commit covers every process created in the loop. Processes that matched
                    // an existing name added nothing to it.
                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex);
                    await transaction.RollbackAsync();
                    throw;
                }
                // The audit for the whole batch is written after the commit. It covers both the
                // newly created processes and the existing processes returned in place of
                // duplicate names.
                await _auditControlChangeRepository.BatchLogEntityChanges<Domain.Process>(Domain.AuditChangeTypeEnum.Create, processes);
                return processes;
            }
        }


        /// <summary>
        /// Soft delete is the default. Passing false removes the rows for good.
        /// </summary>
        public async Task DeleteProcess(Guid id, bool softDelete = true)
        {
            GALBERIX.ISQM.Data.DTOModels.Process existingUnmodified;
            using (var context = new ApplicationContext(_connectionStringService))
            using (var transaction = await context.Database.BeginTransactionAsync())
            {
                var myUserID = await _identityService.GetMyUserID();
                var existing = await context.Processes
                   .Include(process => process.ProcessOwners)
                   .FirstOrDefaultAsync(process => process.Id == id);

                // The lookup has no IsDeleted filter, so a process that is already soft-deleted
                // can still be found, and hard-deleted. Only a missing ID raises
                // NotFoundException.
                if (existing.IsNull())
                    throw new NotFoundException();
                else
                    existingUnmodified = _mapper.Map<GALBERIX.ISQM.Data.DTOModels.Process>(existing);

                var existingOwners = existing.ProcessOwners; // get this reference before delete step        
                // A soft delete only sets the flag and stamps the modifier. Owner and relationship
                // rows stay in place, so RestoreProcess can bring the process back with its links.
                if (softDelete)
                {
                    existing.LastModifiedById = await _identityService.GetMyUserID();
                    existing.LastModifiedDate = DateTime.Now.ToUniversalTime();
                    existing.IsDeleted = true;
                }
                else
                {
                    // A hard delete removes the owner rows, every ItemRelationship with the
                    // process as source or target (parent-component links and child links alike),
                    // and then the process itself. All of this happens in one save.
                    context.ProcessOwners.RemoveRange(existingOwners);

                    var existingRelatedItems = await context.ItemRelationships.Where(x => x.SourceId == id || x.TargetId == id).ToListAsync();
                    context.ItemRelationships.RemoveRange(existingRelatedItems);
                    context.Processes.Remove(existing);
                }
                await context.SaveChangesAsync();
                await transaction.CommitAsync();

                // Owners are notified after the commit, using the owner list captured before the
                // delete. The DTO entity, not a domain process, is passed as the item.
                var usersToNotify = existingOwners.Select(user => user.UserId).ToList();
                await _notificationRepository.CreateUserNotification(
                    usersToNotify,
                    existing,
                    Domain.NotificationTypeEnum.Process,
                    Domain.NotificationTriggerConditionEnum.Item_Deleted);
                // The audit change type follows softDelete. The mapped pre-change value is passed
                // as the previous state.
                await _auditControlChangeRepository.LogEntityChange<GALBERIX.ISQM.Data.DTOModels.Process>(softDelete ? AuditChangeTypeEnum.SoftDelete : AuditChangeTypeEnum.Delete, existing, existingUnmodified);
            }
        }



        /// <summary>
        /// Restoring clears IsDeleted and nothing else: the modifier and modified date are left as
        /// they were. The change is made with a single save and no explicit transaction.
        /// </summary>
        public async Task RestoreProcess(Guid id)
        {
            using (var context = new ApplicationContext(_connectionStringService))
            {
                var existing = await context.Processes.FindAsync(id);
                var existingUnmodified = _mapper.Map<GALBERIX.ISQM.Data.DTOModels.Process>(existing);
                // An unknown ID raises NotFoundException, and nothing is saved or audited.
                if (existing == null)
                    throw new NotFoundException();
                existing.IsDeleted = false;
                context.Processes.Update(existing);
                // The audit entry is requested before SaveChanges runs.
                await _auditControlChangeRepository.LogEntityChange<GALBERIX.ISQM.Data.DTOModels.Process>(AuditChangeTypeEnum.Restore, existing, existingUnmodified);

                await context.SaveChangesAsync();
            }
        }
        /// <summary>
        /// FindAsync does not filter on IsDeleted, so a soft-deleted process is returned as well.
        /// </summary>
        public async Task<GALBERIX.ISQM.Domain.Process> GetProcess(Guid id)
        {
            using (var context = new ApplicationContext(_connectionStringService))
            {

                // Loaded here for SetUserBaseMetaData at the end of the method.
                var existingAppPermissions = context.ApplicationPermissions.ToList();

                var returnObj = _mapper.Map<GALBERIX.ISQM.Domain.Process>(
                        await context.Processes.FindAsync(id));

                // Owners are joined to ApplicationPermission. Owners without an entry are left
                // out, and non-primary owners come before the primary one.
                var owners = context.ProcessOwners
                      .Join(context.ApplicationPermissions,
                     processOwner => processOwner.UserId,
                     applicationPermission => applicationPermission.UserId,
                     (processOwner, applicationPermission) => new
                     {
                         processOwner = processOwner,
                         applicationPermission = applicationPermission
                     })
                      .Where(output => output.processOwner.ProcessId == returnObj.ID)
                      .Select(output => new GALBERIX.ISQM.Domain.Owner
                      {
                          DisplayName = output.applicationPermission.DisplayName,
                          Email = output.applicationPermission.Email,
                          UserID = output.applicationPermission.UserId,
                          IsPrimary = output.processOwner.IsPrimary
                      })
                      .OrderBy(x => x.IsPrimary)
                                    .ThenBy(x => x.DisplayName)
                      .ToList();
                returnObj.Owners = owners;

                // RelatedItems holds every component that is the source of a Parent relationship
                // targeting this process, reduced to its ID and name. The join does not filter out
                // deleted components.
                var relatedItems = context.Components
                      .Join(context.ItemRelationships,
                     component => component.Id,
                     itemRelationship => itemRelationship.SourceId,
                     (component, itemRelationship) => new
                     {
                         component = component,
                         itemRelationship = itemRelationship
                     })
                      .Where(output => output.itemRelationship.TargetId == returnObj.ID && output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.Parent.EnumToString())
                      .Select(output => new GALBERIX.ISQM.Domain.RelatedItem
                      {
                          ItemID = output.component.Id,
                          Name = output.component.Name
                      })
                      .ToList();
                returnObj.RelatedItems = relatedItems;
                // Fills the creator and modifier display names, using "Unknown" when a user has no
                // permission entry.
                SetUserBaseMetaData(returnObj, existingAppPermissions);

                return returnObj;
            }
        }

        /// <summary>
        /// Replaces the name, identifier, description, narrative, full owner set and parent component
        /// of a process. Names must be unique among the non-deleted processes of its evaluation period.
        /// </summary>
        public async Task UpdateProcess(UpdateProcess updated)
        {
            using (var context = new ApplicationContext(_connectionStringService))
            using (var transaction = await context.Database.BeginTransactionAsync())
            {
                // The lookup ignores IsDeleted, so a soft-deleted process can be updated.
                var existing = await context.Processes.FirstOrDefaultAsync(process => process.Id == updated.ID);
                var existingUnmodified = _mapper.Map<GALBERIX.ISQM.Data.DTOModels.Process>(existing);

                if (existing.IsNull())
                    throw new NotFoundException();

                Guid myUserID = await _identityService.GetMyUserID();
                // Raises DuplicateException when another non-deleted process in the same
                // evaluation period already has the requested name. The process itself is
                // excluded, so keeping its own name passes. Example: renaming to "A" fails while
                // another live process in the period is named "A", but succeeds if that process is
                // soft-deleted.
                if (context.Processes.Where(x => x.Name == updated.Name && x.IsDeleted == false && x.Id != updated.ID && x.EvaluationPeriodId == existing.EvaluationPeriodId).ToList().Count > 0)
                    throw new Core.Exceptions.DuplicateException();

                // The evaluation period and the created fields are not changed. Only the editable
                // fields and the modifier stamp are replaced.
                existing.Name = updated.Name;
                existing.Identifier = updated.Identifier;
                existing.Description = updated.Description;
                existing.Narrative = updated.Narrative;
                existing.LastModifiedById = myUserID;
                existing.LastModifiedDate = DateTime.Now.ToUniversalTime();

                // Enumerating context.ProcessOwners queries all owner rows. Those belonging to
                // this process are removed from its navigation collection, and the request's
                // owners are then added, so the owner set is replaced rather than merged.
                foreach (var owner in context.ProcessOwners)
                {
                    if (owner.ProcessId.Equals(updated.ID))
                        existing.ProcessOwners.Remove(owner);
                }
                foreach (var owner in updated.Owners)
                    existing.ProcessOwners.Add(new DTOModels.ProcessOwner
                    {
                        ProcessId = existing.Id,
                        UserId = owner.UserID,
                        IsPrimary = owner.IsPrimary
                    });

                //delete the RelatedItem association before adding them again
                var existingRelatedItems = context.ItemRelationships.Where(m => m.TargetId.Equals(updated.ID) && m.RelationshipType.Equals(ItemRelationshipTypeEnum.Parent.EnumToString()));
                if (existingRelatedItems.Count() != 0)
                    context.ItemRelationships.RemoveRange(existingRelatedItems);

                // The new parent link uses only the first RelatedItems entry, so the request must
                // carry at least one related item, and any further entries are ignored. Earlier
                // Parent links to this process were removed just above, which leaves exactly one
                // parent.
                context.ItemRelationships.Add(new DTOModels.ItemRelationship
                {
                    Id = Guid.NewGuid(),
                    SourceId = updated.RelatedItems.First().ItemID,
                    SourceType = ItemTypeEnum.Component.EnumToString(),
                    TargetId = updated.ID,
                    TargetType = ItemTypeEnum.Process.EnumToString(),
                    RelationshipType = ItemRelationshipTypeEnum.Parent.EnumToString()
                });

                // Field changes, owner replacement and link replacement are all written in one
                // save. They commit together or not at all.
                await context.SaveChangesAsync();
                await transaction.CommitAsync();

                // The audit entry is written after the commit, with the mapped pre-change value as
                // the previous state.
                await _auditControlChangeRepository.LogEntityChange<GALBERIX.ISQM.Data.DTOModels.Process>(AuditChangeTypeEnum.Update, existing, existingUnmodified);
            }
        }

        public async Task<IEnumerable<GALBERIX.ISQM.Domain.AdminContentSearch.ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString)
        {
            using (var connection = new System.Data.SqlClient.SqlConnection(_connectionStringService.GetApplicationConnectionString()))
            {
                // A null searchString matches every process. Otherwise LIKE does a substring
                // match, and % or _ inside the search text act as wildcards. The values are bound
                // as parameters by Dapper.
                var parameters = new { name = searchString, EvaluationPeriodID = evaluationPeriodID };
                var query = @"
                select p.ID as ItemID, p.Name 
                from Process p
                where (@name IS NULL OR p.Name like '%' + @name + '%')
	                and p.EvaluationPeriodID = @EvaluationPeriodID
                    and p.IsDeleted = 0
                order by p.Name asc
             ";

                // Results contain only non-deleted processes of the period, ordered by name. Only
                // the ID and name columns are read.
                var output = await connection.QueryAsync<GALBERIX.ISQM.Domain.AdminContentSearch.ListItem>(query, parameters, commandType: System.Data.CommandType.Text);
                return output;
            }
        }

        public async Task<IEnumerable<GALBERIX.ISQM.Domain.AdminContentSearch.RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID)
        {
            using (var connection = new System.Data.SqlClient.SqlConnection(_connectionStringService.GetApplicationConnectionString()))
            {
                // The SQL unions three sources: components that are the Parent of the item, the
                // item itself read as a process, and risks whose Parent is the item. Each row
                // pairs an item with one owner. Because of the inner join to
                // ApplicationPermission, an item appears only together with owners that have a
                // permission entry. UNION also drops identical rows.
                var parameters = new { itemID = itemID };
                var query = @"
                select c.ID, 'Component' as TypeLabel, 'Component' as Type, c.Name, c.Description, co.UserID as OwnerID, co.IsPrimary, ap.DisplayName, ap.Email, c.LastModifiedDate as LastActivityDateTime
                from Component c
					left join ComponentOwner co on c.ID = co.ComponentID
					join ApplicationPermission ap on co.UserID = ap.UserId
	                inner join ItemRelationship ir on ir.SourceID = c.ID and ir.RelationshipType = 'Parent'
                where ir.TargetID = @itemID
                    and c.IsDeleted = 0

                union

                select p.ID, 'Process' as TypeLabel, 'Process' as Type, Name, p.Description, po.UserID as OwnerID, po.IsPrimary, ap.DisplayName, ap.Email, p.LastModifiedDate as LastActivityDateTime
                from Process p
					left join ProcessOwner po on p.ID = po.ProcessID
					join ApplicationPermission ap on po.UserID = ap.UserId
                where p.ID = @itemID
                    and p.IsDeleted = 0

                union

                select r.ID, 'Risk' as TypeLabel, 'Risk' as Type, r.Name, r.Description, ro.UserID as OwnerID, ro.IsPrimary, ap.DisplayName, ap.Email, r.LastModifiedDate as LastActivityDateTime
                from Risk r
	            left join RiskOwner ro on r.ID = ro.RiskID
				join ApplicationPermission ap on ro.UserID = ap.UserId
	            inner join ItemRelationship ir on ir.TargetID = r.ID and ir.RelationshipType = 'Parent'
                Where ir.SourceID = @itemID 
		              and r.IsDeleted = 0
             ";

                var dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(query, parameters, commandType: System.Data.CommandType.Text);

                // The item-owner rows are folded into one row per item with its owner list,
                // ordered by type and then name.
                var fullSet = ResolveDomainResult(dtoResult);

                // With primaryOwnerID set, an item is kept only if that user is one of its primary
                // owners. With ownerID set, the user must be one of its non-primary owners, and
                // when both are given both must hold. With neither, the Any still needs at least
                // one owner. Example: owners {U1 primary, U2 not primary} pass primaryOwnerID=U1
                // or ownerID=U2, but fail primaryOwnerID=U2.
                fullSet = fullSet.Where(f => f.Owners.Any(o => primaryOwnerID.HasValue ? (o.UserID == primaryOwnerID && o.IsPrimary) : true)
                                        && f.Owners.Any(o => ownerID.HasValue ? (o.UserID == ownerID && !o.IsPrimary) : true));

                // ToList materialises the filtered, ordered set before the connection is disposed.
                return fullSet.ToList();


            }
        }

        public async Task<IEnumerable<GALBERIX.ISQM.Domain.AdminContentSearch.RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID)
        {
            using (var connection = new System.Data.SqlClient.SqlConnection(_connectionStringService.GetApplicationConnectionString()))
            {
                // Same row shape as the related-items query, but over every non-deleted process of
                // the evaluation period, with one row per process-owner pair.
                var parameters = new { evaluationPeriodID = evaluationPeriodID };
                var query = @"
                select p.ID, 'Process' as TypeLabel, 'Process' as Type, Name, p.Description, po.UserID as OwnerID, po.IsPrimary, ap.DisplayName, ap.Email, p.LastModifiedDate as LastActivityDateTime
                from Process p
					left join ProcessOwner po on p.ID = po.ProcessID
					join ApplicationPermission ap on po.UserID = ap.UserId
                where EvaluationPeriodID = @evaluationPeriodID
                    and p.IsDeleted = 0
             ";

                var dtoResult = await connection.QueryAsync<DTOModels.RelatedItemRow>(query, parameters, commandType: System.Data.CommandType.Text);

                var fullSet = ResolveDomainResult(dtoResult);

                // The same owner filters as in GetAdminContentRelatedItems apply. A primary match
                // needs IsPrimary, and an owner match needs a non-primary owner.
                fullSet = fullSet.Where(f => f.Owners.Any(o => primaryOwnerID.HasValue ? (o.UserID == primaryOwnerID && o.IsPrimary) : true)
                                        && f.Owners.Any(o => ownerID.HasValue ? (o.UserID == ownerID && !o.IsPrimary) : true));

                return fullSet.ToList();
            }
        }

        /// <summary>
        /// Scans upward from 1 and returns the first formatted identifier that no non-deleted
        /// process in the period uses, comparing case-insensitively, so gaps are filled first.
        /// Example: if the identifiers for 1 and 3 are taken, the one for 2 is returned. The
        /// identifier is only computed, not stored.
        /// </summary>
        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            using (var context = new ApplicationContext(_connectionStringService))
            {
                var foundIdentifiers = context.Processes
                                .Where(r => r.EvaluationPeriodId == evaluationPeriodID && r.IsDeleted == false)
                                .Select(r => r.Identifier)
                                .ToList();

                int identifierCounter = 1;

                while (true)
                {
                    // The format string is read from configuration on every pass and receives the
                    // counter as argument {0}.
                    string nextIdentifier = string.Format(_config["IdentifierPrefix:Process"], identifierCounter.ToString());

                    if (foundIdentifiers.Any(x => x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        identifierCounter++;
                    }
                    else
                    {
                        return nextIdentifier;
                    }
                }
            }
        }

        /// <summary>
        /// Works like GetNextAvailableIdentifier but keeps state across calls. The counter is
        /// passed by ref, and every returned value is added to foundIdentifiers. Example: with 1
        /// and 2 already taken and counter 1, the first call moves to 3 and returns it. The next
        /// call starts again from the identifier for 1, finds it taken, moves the counter to 4 and
        /// returns that.
        /// </summary>
        private string ResolveIdentifierForBatchAdd(List<string> foundIdentifiers, string nextIdentifier, ref int identifierCounter)
        {
            while (true)
            {
                if (foundIdentifiers.Any(x => x.Equals(nextIdentifier, StringComparison.InvariantCultureIgnoreCase)))
                {
                    identifierCounter++;
                    nextIdentifier = string.Format(_config["IdentifierPrefix:Process"], identifierCounter.ToString());
                }
                else
                {
                    // Recording the returned identifier is what makes the next call in the batch
                    // move past it instead of returning it again.
                    foundIdentifiers.Add(nextIdentifier);
                    return nextIdentifier;
                }
            }
        }

        /// <summary>
        /// When isTrimmed is true, the processes are only mapped: owners are not loaded and the
        /// display names are not resolved. Otherwise one owner query runs per process.
        /// </summary>
        public async Task<IEnumerable<GALBERIX.ISQM.Domain.Process>> GetAllProcesses(Guid evaluationPeriodID, bool isTrimmed = false)
        {
            using (var context = new ApplicationContext(_connectionStringService))
            {
                ICollection<DTOModels.Process> data = context.Processes
                                            .Where(process => process.EvaluationPeriodId == evaluationPeriodID && process.IsDeleted == false)
                                            .ToList();

                // The permission list is loaded even in trimmed mode, but only the untrimmed path
                // uses it.
                var existingAppPermissions = context.ApplicationPermissions.ToList();

                var returnval = new List<GALBERIX.ISQM.Domain.Process>();
                data.ToList().ForEach(item =>
                {
                    var returnObj = _mapper.Map<GALBERIX.ISQM.Domain.Process>(item);
                    if (!isTrimmed)
                    {
                        // Owners are joined to ApplicationPermission and ordered with non-primary
                        // owners first, then by display name.
                        var owners = context.ProcessOwners
                          .Join(context.ApplicationPermissions,
                         processOwner => processOwner.UserId,
                         applicationPermission => applicationPermission.UserId,
                         (processOwner, applicationPermission) => new 
                         { 
                             processOwner = processOwner,
                             applicationPermission = applicationPermission
                         })
                          .Where(output => output.processOwner.ProcessId == returnObj.ID)
                          .Select(output => new GALBERIX.ISQM.Domain.Owner
                          {
                              DisplayName = output.applicationPermission.DisplayName,
                              Email = output.applicationPermission.Email,
                              UserID = output.applicationPermission.UserId,
                              IsPrimary = output.processOwner.IsPrimary
                          })
                          .OrderBy(x => x.IsPrimary)
                                    .ThenBy(x => x.DisplayName)
                          .ToList();
                        returnObj.Owners = owners;
                        SetUserBaseMetaData(returnObj, existingAppPermissions);
                    }
                    returnval.Add(returnObj);
                });
                return returnval;
            }
        }

        /// <summary>
        /// Returns the non-deleted processes linked from any of the given components, each with its
        /// owners, display names and parent components.
        /// </summary>
        public async Task<IEnumerable<GALBERIX.ISQM.Domain.Process>> GetAllProcessesByComponents(GetAllProcessesByComponents getAllProcessesByComponents)
        {
            using (var context = new ApplicationContext(_connectionStringService))
            {
                ICollection<DTOModels.Process> allData = context.Processes.ToList();
                ICollection<DTOModels.Component> allComponents = context.Components.Where(component => component.IsDeleted == false).ToList();
                ICollection<DTOModels.Component> relevantComponents = new List<DTOModels.Component>();
                var existingAppPermissions = context.ApplicationPermissions.ToList();

                //Only take the relevant Components (based on getAllProcessesByComponents.ComponentIDs)
                foreach (Guid componentId in getAllProcessesByComponents.ComponentIDs)
                {
                    // Every requested ID must match a non-deleted component. An ID with no match
                    // makes [0] throw ArgumentOutOfRangeException.
                    DTOModels.Component thisComponent = allComponents.Where(component => component.Id.Equals(componentId)).ToList()[0];
                    relevantComponents.Add(thisComponent);
                }

                //Get the relevant ItemRelationships (the ones that link the Components that we want to get to the relevant Processes)
                ICollection<DTOModels.ItemRelationship> relevantItemRelationships = await context.ItemRelationships
                    .Where(itemRelationship => relevantComponents.Select(component => component.Id).Contains(itemRelationship.SourceId))
                .ToListAsync();

                //Get the ProcessIds that the relevant ItemRelationships are pointing to
                IEnumerable<Guid> processIds = relevantItemRelationships.Select(itemRelationship => itemRelationship.TargetId);

                //Get the set of relevant Processes from the DB
                ICollection<DTOModels.Process> relevantProcesses = context.Processes
                    .Where(process => processIds.Contains(process.Id) && process.IsDeleted == false)
                    .ToList();

                var returnval = new List<GALBERIX.ISQM.Domain.Process>();
                foreach (DTOModels.Process item in relevantProcesses)
                {
                    var returnObj = _mapper.Map<GALBERIX.ISQM.Domain.Process>(item);

                    //Grab the owners associated with the process
                    var owners = context.ProcessOwners
                                      .Join(context.ApplicationPermissions,
                                     processOwner => processOwner.UserId,
                                     applicationPermission => applicationPermission.UserId,
                                     (processOwner, applicationPermission) => new
                                     {
                                         processOwner = processOwner,
                                         applicationPermission = applicationPermission
                                     })
                                      .Where(output => output.processOwner.ProcessId == returnObj.ID)
                                      .Select(output => new GALBERIX.ISQM.Domain.Owner
                                      {
                                          DisplayName = output.applicationPermission.DisplayName,
                                          Email = output.applicationPermission.Email,
                                          UserID = output.applicationPermission.UserId,
                                          IsPrimary = output.processOwner.IsPrimary
                                      })
                                      .OrderBy(x => x.IsPrimary)
                                    .ThenBy(x => x.DisplayName)
                                      .ToList();
                    returnObj.Owners = owners;
                    SetUserBaseMetaData(returnObj, existingAppPermissions);


                    //Add the component associated to the process
                    var relatedItems = context.Components
                          .Join(context.ItemRelationships,
                         component => component.Id,
                         itemRelationship => itemRelationship.SourceId,
                         (component, itemRelationship) => new
                         {
                             component = component,
                             itemRelationship = itemRelationship
                         })
                          .Where(output => output.itemRelationship.TargetId == item.Id && output.itemRelationship.RelationshipType == ItemRelationshipTypeEnum.Parent.EnumToString())
                          .Select(output => new GALBERIX.ISQM.Domain.RelatedItem
                          {
                              ItemID = output.component.Id,
                              Name = output.component.Name
                          })
                          .ToList();
                    returnObj.RelatedItems = relatedItems;

                    returnval.Add(returnObj);
                }
                return returnval;
            }
        }

        /// <summary>
        /// processIds stays an IQueryable, so it becomes a subquery in the owner query and no
        /// separate list is loaded. Distinct compares the four projected values, so a user who is
        /// primary on one process and non-primary on another appears twice, once per flag.
        /// Non-primary entries come first.
        /// </summary>
        public async Task<List<GALBERIX.ISQM.Domain.Owner>> GetAllProcessOwners(Guid evaluationPeriodID)
        {
            using (var context = new ApplicationContext(_connectionStringService))
            {
                //Get the processes for this evaluation period
                IQueryable<Guid> processIds = context.Processes
                                            .Where(c => c.EvaluationPeriodId == evaluationPeriodID && c.IsDeleted == false)
                                            .Select(output => output.Id);

                //Get the owners for the aforementioned processes 
                var owners = context.ProcessOwners
                      .Join(context.ApplicationPermissions,
                     processOwner => processOwner.UserId,
                     applicationPermission => applicationPermission.UserId,
                     (processOwner, applicationPermission) => new
                     {
                         processOwner = processOwner,
                         applicationPermission = applicationPermission
                     })
                      .Where(output => processIds.Contains(output.processOwner.ProcessId))
                      .Select(output => new GALBERIX.ISQM.Domain.Owner 
                      { 
                          DisplayName = output.applicationPermission.DisplayName,
                          Email = output.applicationPermission.Email,
                          UserID = output.applicationPermission.UserId,
                          IsPrimary = output.processOwner.IsPrimary
                      })
                      .Distinct()
                      .OrderBy(x => x.IsPrimary)
                                    .ThenBy(x => x.DisplayName)
                      .ToList();
                return owners;
            }
        }

        public async Task<bool> HasRelatedItems(Guid id)
        {
            // The check is passed to the base repository with the Process item type.
            return await _baseRepository.HasRelatedItems(id, ItemTypeEnum.Process);
        }
    }
}
