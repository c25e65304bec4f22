/*
 * Handles objectives through the objective repository. Reads and creates pass straight through.
 * Delete reads the objective, refuses it while LockedBy is set, and runs a related-item validator.
 * Update reads it, checks the lock owner through AuthorizeEditOrUpdate, then validates before
 * writing. Delete, restore and update carry AuthorizeRight for the risk management object with the
 * Edit right.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Domain.Validations;
using GALBERIX.ISQM.Logic.Attributes;
using GALBERIX.ISQM.Logic.Extensions;
using GALBERIX.ISQM.Logic.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Objective Service
    /// </summary>
    public interface IObjectiveService
    {
        Task<Objective> CreateObjective(NewObjective newObjective);
        Task<IEnumerable<Objective>> BatchCreateObjectives(IEnumerable<NewObjective> newObjectives);
        /// <summary>
        /// Callers typed as IObjectiveService get softDelete true; ObjectiveService's own signature
        /// defaults to ServiceConstants.DefaultSoftDelete.
        /// </summary>
        Task DeleteObjective(Guid id, bool softDelete = true);
        Task RestoreObjective(Guid id);
        Task<Objective> GetObjective(Guid id);
        Task<IEnumerable<Objective>> GetAllObjectives(Guid evaluationPeriodID);
        Task<IEnumerable<Objective>> GetAllObjectivesByComponents(GetAllObjectivesByComponents getAllObjectivesByComponents);
        Task UpdateObjective(UpdateObjective updateObjective);
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);
    }

    /// <summary>
    /// Service class for Objective
    /// </summary>
    public partial class ObjectiveService : IObjectiveService
    {
        private readonly IObjectiveRepository _repository;

        public ObjectiveService(IObjectiveRepository repository)
        {
            _repository = repository;
        }

        public async Task<Objective> CreateObjective(NewObjective newObjective)
        {
            // No validation happens here; single and batch creates rely on the repository alone.
            return await _repository.CreateObjective(newObjective);
        }

        public async Task<IEnumerable<Objective>> BatchCreateObjectives(IEnumerable<NewObjective> newObjectives)
        {
            return await _repository.BatchCreateObjectives(newObjectives);
        }

        /// <summary>
        /// ObjectiveService DeleteObjective
        /// </summary>
        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.RiskManagementObjectName, PermissionRightConstants.Edit)]
        public async Task DeleteObjective(Guid id, bool softDelete = ServiceConstants.DefaultSoftDelete)
        {
            // The objective must exist; a null result fails at the LockedBy check, before any
            // validation or delete.
            var entity = await GetObjective(id);

            if (entity.LockedBy != null)
                    throw new BusinessLogicException("Cannot delete because this objective is being edited by another user");

            // If ValidateForDelete throws, the repository delete does not run.
            var service = GetObjectiveDeleteService();
            await service.ValidateForDelete(id);

            await _repository.DeleteObjective(id, softDelete);
        }

        /// <summary>
        /// ObjectiveService RestoreObjective
        /// </summary>
        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.RiskManagementObjectName, PermissionRightConstants.Edit)]
        public async Task RestoreObjective(Guid id)
        {
            await _repository.RestoreObjective(id);
        }

        public async Task<Objective> GetObjective(Guid id)
        {
            return await _repository.GetObjective(id);
        }

        public async Task<IEnumerable<Objective>> GetAllObjectives(Guid evaluationPeriodID)
        {
            // All objectives of one evaluation period, in the order the repository returns them.
            return await _repository.GetAllObjectives(evaluationPeriodID);
        }

        public async Task<IEnumerable<Objective>> GetAllObjectivesByComponents(GetAllObjectivesByComponents getAllObjectivesByComponents)
        {
            return await _repository.GetAllObjectivesByComponents(getAllObjectivesByComponents);
        }

        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.RiskManagementObjectName, PermissionRightConstants.Edit)]
        public async Task UpdateObjective(UpdateObjective updateObjective)
        {
            // The stored objective, not the update request, is what the lock owner check runs
            // against.
            var entity = await GetObjective(updateObjective.ID);

            /// Only allow the user that locked it to make updates
            await AuthorizeEditOrUpdate.AuthorizeRequest(entity);

            // Validation runs only after the lock check, and the write only after validation.
            var service = GetObjectiveUpdateService();
            await service.ValidateForUpdate(updateObjective);

            await _repository.UpdateObjective(updateObjective);
        }

        /// <summary>
        /// Return the next available identifier (eg. RMO0133) to use for new objectives
        /// </summary>
        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            return await _repository.GetNextAvailableIdentifier(evaluationPeriodID);
        }

        /// <summary>
        /// Both validators are new instances built around the repository's HasRelatedItems. They
        /// are built the same way and differ only in which Validate method the caller uses.
        /// </summary>
        private ItemValidationService<UpdateObjective> GetObjectiveDeleteService() => new(_repository.HasRelatedItems);

        private ItemValidationService<UpdateObjective> GetObjectiveUpdateService() => new(_repository.HasRelatedItems);
    }
}
