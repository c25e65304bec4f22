/*
 * Handles processes through the process repository. Creates and reads pass through. Delete reads
 * the process, refuses it while LockedBy is set, and runs the validator from
 * GetProcessDeleteService. Update checks the lock owner through AuthorizeEditOrUpdate, then
 * validates with GetProcessUpdateService before writing. Delete, restore and update carry
 * AuthorizeRight for the risk management object with the Edit right.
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
    /// Service class for Process
    /// </summary>
    public partial class ProcessService : IProcessService
    {
        private readonly IProcessRepository _repository;

        public ProcessService(IProcessRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// ProcessService CreateProcess
        /// </summary>
        public async Task<Process> CreateProcess(NewProcess newProcess)
        {            
            // Creates, single and batch, are not validated in this layer.
            return await _repository.CreateProcess(newProcess);                           
        }

        /// <summary>
        /// ProcessService BatchCreateProcesses
        /// </summary>
        public async Task<IEnumerable<Process>> BatchCreateProcesses(IEnumerable<NewProcess> newProcesses)
        {
            return await _repository.BatchCreateProcesses(newProcesses);
        }

        /// <summary>
        /// ProcessService DeleteProcess
        /// </summary>
        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.RiskManagementObjectName, PermissionRightConstants.Edit)]
        public async Task DeleteProcess(Guid id, bool softDelete = ServiceConstants.DefaultSoftDelete)
        {
            // The process must exist; a null result fails at the LockedBy check before the
            // validator or delete runs.
            var entity = await GetProcess(id);

            if (entity.LockedBy != null)
                throw new BusinessLogicException("Cannot delete because this process is being edited by another user");

            // A thrown ValidateForDelete stops the delete.
            var service = GetProcessDeleteService();
            await service.ValidateForDelete(id);

            await _repository.DeleteProcess(id, softDelete);
        }

        /// <summary>
        /// ProcessService RestoreProcess
        /// </summary>
        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.RiskManagementObjectName, PermissionRightConstants.Edit)]
        public async Task RestoreProcess(Guid id)
        {
            // Restore goes straight to the repository without lock or related-item checks.
            await _repository.RestoreProcess(id);
        }

        /// <summary>
        /// ProcessService GetProcess
        /// </summary>
        public async Task<Process> GetProcess(Guid id)
        {
            return await _repository.GetProcess(id);
        }

        public async Task<IEnumerable<Process>> GetAllProcesses(Guid evaluationPeriodID)
        {
            // All processes for one evaluation period, as the repository returns them; the
            // components request below is passed whole.
            return await _repository.GetAllProcesses(evaluationPeriodID);
        }
        public async Task<IEnumerable<Process>> GetAllProcessesByComponents(GetAllProcessesByComponents getAllProcessesByComponents)
        {
            return await _repository.GetAllProcessesByComponents(getAllProcessesByComponents);
        }

        /// <summary>
        /// ProcessService UpdateProcess
        /// </summary>
        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.RiskManagementObjectName, PermissionRightConstants.Edit)]
        public async Task UpdateProcess(UpdateProcess updateProcess)
        {
            // The lock owner check runs against the stored process, read here by the update's ID.
            var entity = await GetProcess(updateProcess.ID);

            /// Only allow the user that locked it to make updates
            await AuthorizeEditOrUpdate.AuthorizeRequest(entity);

            // Validation comes after the lock check and before the write; if either throws,
            // nothing is saved.
            var service = GetProcessUpdateService();
            await service.ValidateForUpdate(updateProcess);

            await _repository.UpdateProcess(updateProcess);
        }

        /// <summary>
        /// Return the next available identifier (eg. RMR0133) to use for new processes
        /// </summary>
        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            return await _repository.GetNextAvailableIdentifier(evaluationPeriodID);
        }
    }
}
