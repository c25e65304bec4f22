/*
 * Handles components through the component repository. Delete and update guard the write. Both
 * read the stored component first. Delete refuses a component whose LockedBy is set, and update
 * goes through AuthorizeEditOrUpdate. Both then run an ItemValidationService built around the
 * repository's HasRelatedItems before writing. Delete, restore and update carry AuthorizeRight for
 * the risk management object with the Edit right, while creates and reads pass straight through.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Domain.Validations;
using GALBERIX.ISQM.Logic.Attributes;
using GALBERIX.ISQM.Logic.Extensions;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Component Service
    /// </summary>
    public interface IComponentService
    {
        Task<Component> CreateComponent(NewComponent newComponent);
        Task<IEnumerable<Component>> BatchCreateComponents(IEnumerable<NewComponent> newComponents);
        /// <summary>
        /// The true default here is what callers typed as IComponentService get; ComponentService's
        /// own signature defaults to ServiceConstants.DefaultSoftDelete.
        /// </summary>
        Task DeleteComponent(Guid id, bool softDelete = true);
        Task RestoreComponent(Guid id);
        Task<Component> GetComponent(Guid id);
        Task UpdateComponent(UpdateComponent component);
        Task<int> GetNextAvailableComponentNumber(Guid evaluationPeriodID);
        Task<IEnumerable<Component>> GetAllComponents(Guid evaluationPeriodID);
    }

    /// <summary>
    /// Service class for Component
    /// </summary>
    public partial class ComponentService : IComponentService
    {
        private readonly IComponentRepository _repository;

        public ComponentService(IComponentRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// ComponentService CreateComponent
        /// </summary>
        public async Task<Component> CreateComponent(NewComponent newComponent)
        {
            return await _repository.CreateComponent(newComponent);
        }

        /// <summary>
        /// ComponentService BatchCreateComponents
        /// </summary>
        public async Task<IEnumerable<Component>> BatchCreateComponents(IEnumerable<NewComponent> newComponents)
        {
            return await _repository.BatchCreateComponents(newComponents);
        }

        /// <summary>
        /// ComponentService DeleteComponent
        /// </summary>
        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.RiskManagementObjectName, PermissionRightConstants.Edit)]
        public async Task DeleteComponent(Guid id, bool softDelete = ServiceConstants.DefaultSoftDelete)
        {
            // The component must exist, because a null from GetComponent fails at the LockedBy
            // check with NullReferenceException. A component still locked for editing is refused
            // before any related-item check or delete.
            var entity = await GetComponent(id);

            if (entity.LockedBy != null)
                    throw new BusinessLogicException("Cannot delete because this component is being edited by another user");

            // A fresh validator is built per call; if ValidateForDelete throws, the repository
            // delete never runs.
            var service = GetComponentDeleteService();
            await service.ValidateForDelete(id);

            await _repository.DeleteComponent(id, softDelete);
        }

        /// <summary>
        /// ComponentService RestoreComponent
        /// </summary>
        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.RiskManagementObjectName, PermissionRightConstants.Edit)]
        public async Task RestoreComponent(Guid id)
        {
            await _repository.RestoreComponent(id);
        }

        /// <summary>
        /// ComponentService GetComponent
        /// </summary>
        public async Task<Component> GetComponent(Guid id)
        {
            return await _repository.GetComponent(id);
        }

        /// <summary>
        /// ComponentService UpdateComponent
        /// </summary>
        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.RiskManagementObjectName, PermissionRightConstants.Edit)]
        public async Task UpdateComponent(UpdateComponent component)
        {
            // The lock owner check runs against the stored component, not the incoming update.
            var entity = await GetComponent(component.ID);
            
            /// Only allow the user that locked it to make updates
            await AuthorizeEditOrUpdate.AuthorizeRequest(entity);

            // The update is validated only after the lock check passes, and the repository write
            // happens only after both.
            var service = GetComponentUpdateService();
            await service.ValidateForUpdate(component);

            await _repository.UpdateComponent(component);
        }


        /// <summary>
        /// Gets the next available component number
        /// </summary>
        public async Task<int> GetNextAvailableComponentNumber(Guid evaluationPeriodID)
        {
            return await _repository.GetNextAvailableComponentNumber(evaluationPeriodID);
        }


        public async Task<IEnumerable<Component>> GetAllComponents(Guid evaluationPeriodID)
        {
            return await _repository.GetAllComponents(evaluationPeriodID);
        }

        /// <summary>
        /// Each call builds a new validator around the repository's HasRelatedItems method group.
        /// The delete and update validators are constructed the same way and differ only in which
        /// Validate method the caller uses.
        /// </summary>
        private Services.ItemValidationService<UpdateComponent> GetComponentDeleteService() => new(_repository.HasRelatedItems);

        private Services.ItemValidationService<UpdateComponent> GetComponentUpdateService() => new(_repository.HasRelatedItems);
    }
}
