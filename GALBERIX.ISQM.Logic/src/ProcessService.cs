using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Localization;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// The Process Service for all business activities concerning the Process
    /// </summary>
    public class ProcessService : IProcessService
    {
        private readonly IProcessRepository _repository;
        private readonly IEvaluationPeriodRepository _evaluationPeriodRepository;
        private IStringLocalizer<ProcessService> _localizer;
        private IStringLocalizer<Core.Resources.SharedTranslations> _sharedLocalizer;
        private const string TEXT_NO_PRIMARY_OWNER_FOUND = "TEXT_NO_PRIMARY_OWNER";
        private const string RELATED_ITEMS_FOUND = "RELATED_ITEMS_FOUND";
        private const string TEXT_NAME_TAKEN = "TEXT_NAME_TAKEN";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="repository"><see cref="IProcessRepository"/></param>
        /// <param name="localizer"><see cref="IStringLocalizer{ProcessService}"/></param>
        /// <param name="sharedLocalizer"><see cref="IStringLocalizer{SharedTranslations}"/></param>
        /// <param name="evaluationPeriodRepository"><see cref="IEvaluationPeriodRepository"/></param>
        public ProcessService(IProcessRepository repository,
            IStringLocalizer<ProcessService> localizer,
            IStringLocalizer<Core.Resources.SharedTranslations> sharedLocalizer,
            IEvaluationPeriodRepository evaluationPeriodRepository)
        {
            _repository = repository;
            _localizer = localizer;
            _sharedLocalizer = sharedLocalizer;
            _evaluationPeriodRepository = evaluationPeriodRepository;
        }

        /// <summary>
        /// Create a Process
        /// </summary>
        /// <param name="newProcess">newProcess</param> 
        /// <returns>a new Process</returns>
        public async Task<Process> CreateProcess(NewProcess newProcess)
        {
            // The frozen check runs first, so a request against a frozen period fails there before
            // owners or names are examined.
            await _evaluationPeriodRepository.ValidateIsNotFrozen(newProcess.EvaluationPeriodID);
            // An empty owner list also fails here, because All is true on an empty sequence; at
            // least one owner must be flagged primary.
            if (newProcess.Owners.All(owner => owner.IsPrimary == false))
            {
                throw new UpdateConflictException(_localizer[TEXT_NO_PRIMARY_OWNER_FOUND]);
            }
            // The second argument to GetAllProcesses is true here but false in the search method
            // below, so this list may differ from what GetAllProcesses returns to callers.
            List<Process> trimmedExistingProcesses = _repository
                                                    .GetAllProcesses(newProcess.EvaluationPeriodID, true).Result.ToList();
            // Name comparison is ordinal and case-sensitive, so "Audit" and "audit" are treated as
            // different names.
            if (trimmedExistingProcesses.Any(process => process.EvaluationPeriodID.Equals(newProcess.EvaluationPeriodID) && process.Name.Equals(newProcess.Name)))
            {
                throw new UpdateConflictException(_sharedLocalizer[TEXT_NAME_TAKEN, newProcess.Name]);
            }
            return await _repository.CreateProcess(newProcess);

        } 
        
        /// <summary>
        /// Batch Create a Process
        /// </summary>
        /// <param name="newProcesses">newProcess</param> 
        /// <returns>a new Process</returns>
        public async Task<IEnumerable<Process>> BatchCreateProcesses(IEnumerable<NewProcess> newProcesses)
        {
            // Verify first Process's evaluationPeriodID
            await _evaluationPeriodRepository.ValidateIsNotFrozen(newProcesses.First().EvaluationPeriodID);
            // Only the first item's period is checked for freezing, and none of the owner or
            // duplicate-name rules from CreateProcess apply to batch items. An empty sequence
            // throws from First before the repository is called.
            return await _repository.BatchCreateProcesses(newProcesses);
        }

        /// <summary>
        /// Delete a Process
        /// </summary>
        /// <param name="id">id of the Process being deleted</param>
        /// <param name="softDelete">soft delete or hard delete, default to soft</param>
        /// <returns>A confirmation that the Process had been deleted (successful == no exception)</returns>
        public async Task DeleteProcess(Guid id, bool softDelete = true)
        {
            // The process is loaded to learn its evaluation period, since the frozen check needs a
            // period ID rather than the process ID.
            Process initialProcess = await _repository.GetProcess(id);
            await _evaluationPeriodRepository.ValidateIsNotFrozen(initialProcess.EvaluationPeriodID);
            // Deletion is refused while related items exist, whether the delete is soft or hard.
            if (await _repository.HasRelatedItems(id))
            {
                throw new ConflictException(_localizer[RELATED_ITEMS_FOUND]);
            }
            await _repository.DeleteProcess(id, softDelete);
        }

        /// <summary>
        /// Restore the Process
        /// </summary>
        /// <param name="id">the id of the Process to restore</param>
        /// <returns>a confirmation that the Process was restored(successful == no exception)</returns>
        public async Task RestoreProcess(Guid id)
        {
            // Restore is blocked in a frozen period in the same way as delete.
            Process initialProcess = await _repository.GetProcess(id);
            await _evaluationPeriodRepository.ValidateIsNotFrozen(initialProcess.EvaluationPeriodID);
            await _repository.RestoreProcess(id);
        }

        /// <summary>
        /// Get the Process
        /// </summary>
        /// <param name="id">The id of the Process being retrieved</param>              
        /// <returns>A new Process</returns>
        public async Task<Process> GetProcess(Guid id)
        {
            return await _repository.GetProcess(id);
        }
       
        /// <summary>
        /// Get all Processes by Components
        /// </summary>
        /// <param name="getAllProcessesByComponents"><see cref="GetAllProcessesByComponents"/></param>
        /// <returns>A list of Processes</returns>
        public async Task<IEnumerable<Process>> GetAllProcessesByComponents(GetAllProcessesByComponents getAllProcessesByComponents)
        {
            return await _repository.GetAllProcessesByComponents(getAllProcessesByComponents);
        }

        /// <summary>
        /// Update an Process
        /// </summary>
        /// <param name="updateProcess">updateProcess</param>
        /// <returns>a confirmation that the Process was updated(successful == no exception</returns>
        public async Task UpdateProcess(UpdateProcess updateProcess)
        {
            // The period is taken from the request itself, not from the stored process.
            await _evaluationPeriodRepository.ValidateIsNotFrozen(updateProcess.EvaluationPeriodID);
            if (updateProcess.Owners.All(owner => owner.IsPrimary == false))
            {
                throw new UpdateConflictException(_localizer[TEXT_NO_PRIMARY_OWNER_FOUND]);
            }
            List<Process> trimmedExistingProcesses = _repository
                                                    .GetAllProcesses(updateProcess.EvaluationPeriodID, true).Result.ToList();
            // First throws if the process is not in the list for the given period, so an update
            // that names a different period than the one the process belongs to fails here.
            var nameChanged = updateProcess.Name != trimmedExistingProcesses.First(x => x.ID == updateProcess.ID).Name;
            // The duplicate check only runs when the name changes, so resaving a process under its
            // own name is not rejected as taken by itself.
            if (nameChanged && trimmedExistingProcesses.Any(process => process.EvaluationPeriodID.Equals(updateProcess.EvaluationPeriodID) && process.Name.Equals(updateProcess.Name)))
            {
                throw new UpdateConflictException(_sharedLocalizer[TEXT_NAME_TAKEN, updateProcess.Name]);
            }
            await _repository.UpdateProcess(updateProcess);
        }

        /// <summary>
        /// Get the final name given the desired name
        /// </summary>
        /// <param name="evaluationPeriodID">the id of the evaluationPeriod the Process is under</param>
        /// <returns></returns>
        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            return await _repository.GetNextAvailableIdentifier(evaluationPeriodID);
        }

        #region AssistBar Search Method

        /// <summary>
        /// Get all the Processes (AssistBar Bar)
        /// </summary>
        /// <returns> A List of Process</returns>
        public async Task<IEnumerable<Process>> GetAllProcesses(Guid evaluationPeriodID)
        {
            return await _repository.GetAllProcesses(evaluationPeriodID, false);
        }
        #endregion
    }
}
