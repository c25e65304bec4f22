/*
 * Handles findings through the finding repository. Create hands the request to a creation
 * validator and stores what it returns. Delete refuses a locked finding and runs the delete
 * validator. Update tags history entries with JSON file names, checks the lock owner, validates,
 * then writes. Lists are sorted by CreatedDate ascending, and the status, nature, evaluation and
 * deficiency type lists come straight from the repository. Writes carry AuthorizeRight for the
 * finding management object with the Edit right.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Domain.Validations;
using GALBERIX.ISQM.Logic.Attributes;
using GALBERIX.ISQM.Logic.Extensions;
using GALBERIX.ISQM.Logic.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Service class for Finding
    /// </summary>
    public partial class FindingService : IFindingService
    {
        private readonly IFindingRepository _repository;

        public FindingService(IFindingRepository repository)
        {
            _repository = repository;
        }

        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.FindingManagementObjectName, PermissionRightConstants.Edit)]
        public async Task<Finding> CreateFinding(NewFinding newFinding)
        {
            // The validator's result, not the raw request, is what gets stored; if validation
            // throws, nothing is created.
            return await _repository.CreateFinding( await  GetFindingCreateService().ValidateForCreation(newFinding));
        }

        /// <summary>
        /// FindingService DeleteFinding
        /// </summary>
        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.FindingManagementObjectName, PermissionRightConstants.Edit)]
        public async Task DeleteFinding(Guid id, bool softDelete = ServiceConstants.DefaultSoftDelete)
        {
            // The finding must exist. The lock check then refuses one that another user is editing
            // before related items are checked.
            var entity = await GetFinding(id);

            if (entity.LockedBy != null)
                throw new BusinessLogicException("Cannot delete because this finding is being edited by another user");

            await GetFindingDeleteService().ValidateForDelete(id);

            await _repository.DeleteFinding(id, softDelete);
        }

        /// <summary>
        /// FindingService RestoreFinding
        /// </summary>
        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.FindingManagementObjectName, PermissionRightConstants.Edit)]
        public async Task RestoreFinding(Guid id)
        {
            await _repository.RestoreFinding(id);
        }

        public async Task<Finding> GetFinding(Guid id)
        {
            return await _repository.GetFinding(id);
        }

        public async Task<IEnumerable<Finding>> GetAllFindings(Guid evaluationPeriodID)
        {
            // Sorting is applied after the repository returns, oldest CreatedDate first; the
            // OrderBy is deferred until the caller enumerates.
            return (await _repository.GetAllFindings(evaluationPeriodID)).OrderBy(o => o.CreatedDate);
        }

        public async Task<IEnumerable<Finding>> GetAllComponentFindings(Guid componentID)
        {
            return (await _repository.GetAllComponentFindings(componentID)).OrderBy(o => o.CreatedDate);
        }

        [AuthorizeRight(Domain.Validations.ObjectValidationConstants.FindingManagementObjectName, PermissionRightConstants.Edit)]
        public async Task UpdateFinding(UpdateFinding updateFinding)
        {
            //Append the JSON file name extended type for all history entries as appropriate for the specific file.
            if (updateFinding.FindingHistory != null)
            foreach (var history in updateFinding.FindingHistory) 
            {
                // Each entry whose UpdatedText matches one of the three field-change constants
                // gets the mapped JSON file name, and other entries keep their FileName. This
                // tagging runs before the lock and validation checks.
                if (history.UpdatedText == ChangeConstants.IdentifyingInformationFieldChangeUpdatedText)
                    history.FileName = ServiceConstants.JSONFileNameMap[ServiceConstants.IdentifyingInformationJSONFileName]; 
                if (history.UpdatedText == ChangeConstants.ExceptionSummaryFieldChangeUpdatedText)
                    history.FileName = ServiceConstants.JSONFileNameMap[ServiceConstants.ExceptionSummaryJSONFileName];
                if (history.UpdatedText == ChangeConstants.CriticalEvaluationsFieldChangeUpdatedText)
                    history.FileName = ServiceConstants.JSONFileNameMap[ServiceConstants.CriticalEvaluationsJSONFileName];
            }

            // The stored finding is what the lock owner check runs against.
            var entity = await GetFinding(updateFinding.ID);

            //Only allow the user that locked it to make updates
            await AuthorizeEditOrUpdate.AuthorizeRequest(entity);

            var service = GetFindingUpdateService();
            // If validation throws, the repository is never called.
            await service.ValidateForUpdate(updateFinding);

            //Replace existing History list if provided could be with adds, updates and/or deletes in the list
            if (updateFinding.FindingHistory != null)
                entity.FindingHistory = updateFinding.FindingHistory;

            // The request itself, with its tagged history, is what the repository writes.
            await _repository.UpdateFinding(updateFinding);
        }

        /// <summary>
        /// Return the next available identifier (eg. F0527.1) to use for new findings
        /// </summary>
        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            return await _repository.GetNextAvailableIdentifier(evaluationPeriodID);
        }

        public async Task<IEnumerable<FindingStatus>> GetStatusTypes()
        {
            return await _repository.GetStatusTypes();
        }

        public async Task<IEnumerable<FindingNature>> GetNatureTypes()
        {
            return await _repository.GetNatureTypes();
        }

        public async Task<IEnumerable<FindingEvaluation>> GetEvaluationTypes()
        {
            return await _repository.GetEvaluationTypes();
        }
        
        public async Task<IEnumerable<FindingDeficiencyType>> GetDeficiencyTypes()
        {
            return await _repository.GetDeficiencyTypes();
        }

        public async Task<IEnumerable<Owner>> GetAllFindingOwnersAndReviewers(Guid evaluationPeriodID)
        {
            return await _repository.GetAllFindingOwnersAndReviewers(evaluationPeriodID);
        }
    }
}
