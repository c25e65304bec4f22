using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Data;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// The Requirement Service for all business activities concerning the Requirement
    /// </summary>
    public class RequirementService : IRequirementService
    {
        private readonly IRequirementRepository _repository;
        private readonly IEvaluationPeriodRepository _evaluationPeriodRepository;
        private IStringLocalizer<RequirementService> _localizer;
        private IStringLocalizer<Core.Resources.SharedTranslations> _sharedLocalizer;
        private const string TEXT_NO_PRIMARY_OWNER_FOUND = "TEXT_NO_PRIMARY_OWNER";
        private const string RELATED_ITEMS_FOUND = "RELATED_ITEMS_FOUND";
        private const string TEXT_NAME_TAKEN = "TEXT_NAME_TAKEN";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="repository"><see cref="IRequirementRepository"/></param>
        /// <param name="localizer"><see cref="IStringLocalizer{RequirementService}"/></param>
        /// <param name="sharedLocalizer"><see cref="IStringLocalizer{SharedTranslations}"/></param>
        /// <param name="evaluationPeriodRepository"><see cref="IEvaluationPeriodRepository"/></param>
        public RequirementService(IRequirementRepository repository,
            IStringLocalizer<RequirementService> localizer,
            IStringLocalizer<Core.Resources.SharedTranslations> sharedLocalizer,
            IEvaluationPeriodRepository evaluationPeriodRepository)
        {
            _repository = repository;
            _localizer = localizer;
            _sharedLocalizer = sharedLocalizer;
            _evaluationPeriodRepository = evaluationPeriodRepository;
        }

        /// <summary>
        /// Create a Requirement
        /// </summary>
        /// <param name="newRequirement">newRequirement</param> 
        /// <returns>a new Requirement</returns>
        public async Task<Requirement> CreateRequirement(NewRequirement newRequirement)
        {
            // The frozen check runs before the owner and name rules, so a frozen period rejects
            // the request regardless of its content.
            await _evaluationPeriodRepository.ValidateIsNotFrozen(newRequirement.EvaluationPeriodID);
            // An empty owner list fails this test, so every requirement needs at least one owner
            // marked primary.
            if (newRequirement.Owners.All(owner => owner.IsPrimary == false))
            {
                throw new UpdateConflictException(_localizer[TEXT_NO_PRIMARY_OWNER_FOUND]);
            }
            // The period is passed to the repository, so names only need to be unique within one
            // evaluation period. The result is read through .Result, which blocks the thread.
            List<Requirement> trimmedExistingRequirements = _repository
                                                    .GetAllRequirements(newRequirement.EvaluationPeriodID, true).Result.ToList();
            // The comparison is ordinal and case-sensitive; names differing only in letter case
            // are both accepted.
            if (trimmedExistingRequirements.Any(requirement => requirement.Name.Equals(newRequirement.Name)))
            {
                throw new UpdateConflictException(_sharedLocalizer[TEXT_NAME_TAKEN, newRequirement.Name]);
            }
            return await _repository.CreateRequirement(newRequirement);
        }

        /// <summary>
        /// Batch Create a Requirement
        /// </summary>
        /// <param name="newRequirements">newRequirement</param> 
        /// <returns>a new Requirement</returns>
        public async Task<IEnumerable<Requirement>> BatchCreateRequirements(IEnumerable<NewRequirement> newRequirements)
        {
            // Verify first Requirement's evaluationPeriodID
            await _evaluationPeriodRepository.ValidateIsNotFrozen(newRequirements.First().EvaluationPeriodID);
            // Only the first requirement's period is checked, and batch items skip the owner and
            // duplicate-name rules. An empty input throws from First.
            return await _repository.BatchCreateRequirements(newRequirements);
        }

        /// <summary>
        /// Delete a Requirement
        /// </summary>
        /// <param name="id">id of the Requirement being deleted</param>
        /// <param name="softDelete">soft delete or hard delete, default to soft</param>
        /// <returns>a confirmation that the Requirement had been deleted (successful == no exception)</returns>
        public async Task DeleteRequirement(Guid id, bool softDelete = true)
        {
            // Loaded to find the requirement's period for the frozen check.
            Requirement initialRequirement = await _repository.GetRequirement(id);
            await _evaluationPeriodRepository.ValidateIsNotFrozen(initialRequirement.EvaluationPeriodID);
            // Related items block both soft and hard deletes.
            if (await _repository.HasRelatedItems(id))
            {
                throw new ConflictException(_localizer[RELATED_ITEMS_FOUND]);
            }
            await _repository.DeleteRequirement(id, softDelete);
        }

        /// <summary>
        /// Restore the Requirement
        /// </summary>
        /// <param name="id">the id of the Requirement to restore</param>
        /// <returns>a confirmation that the Requirement was restored(successful == no exception)</returns>
        public async Task RestoreRequirement(Guid id)
        {
            // Restoring into a frozen period is rejected just like deleting from one.
            Requirement initialRequirement = await _repository.GetRequirement(id);
            await _evaluationPeriodRepository.ValidateIsNotFrozen(initialRequirement.EvaluationPeriodID);
            await _repository.RestoreRequirement(id);
        }

        /// <summary>
        /// Get the Requirement
        /// </summary>
        /// <param name="id">The id of the Requirement being retrieved</param>              
        /// <returns>A new Requirement</returns>
        public async Task<Requirement> GetRequirement(Guid id)
        {
            return await _repository.GetRequirement(id);
        }

        /// <summary>
        /// Update an Requirement
        /// </summary>
        /// <param name="updateRequirement">updateRequirement</param>
        /// <returns>a confirmation that the Requirement was updated(successful == no exception</returns>
        public async Task UpdateRequirement(UpdateRequirement updateRequirement)
        {
            // The frozen check uses the period from the request, not the stored record's period.
            await _evaluationPeriodRepository.ValidateIsNotFrozen(updateRequirement.EvaluationPeriodID);
            if (updateRequirement.Owners.All(owner => owner.IsPrimary == false))
            {
                throw new UpdateConflictException(_localizer[TEXT_NO_PRIMARY_OWNER_FOUND]);
            }
            // Get what the Requirement looked like before, to see if name changed
            List<Requirement> trimmedExistingRequirements = _repository.GetAllRequirements(updateRequirement.EvaluationPeriodID, true).Result.ToList();
            // First throws if the ID is not found among this period's requirements, for example
            // when the request carries another period's ID.
            var nameChanged = updateRequirement.Name != trimmedExistingRequirements.First(x => x.ID == updateRequirement.ID).Name;
            // Skipping the check when the name is unchanged stops the requirement from matching
            // itself in the list.
            if (nameChanged && trimmedExistingRequirements.Any(requirement => requirement.Name.Equals(updateRequirement.Name)))
            {
                throw new UpdateConflictException(_sharedLocalizer[TEXT_NAME_TAKEN, updateRequirement.Name]);
            }
            await _repository.UpdateRequirement(updateRequirement);
        }

        /// <summary>
        /// Get the final name given the desired name
        /// </summary>
        /// <param name="evaluationPeriodID">the id of the evaluationPeriod the Requirement is under</param>
        /// <returns></returns>
        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            return await _repository.GetNextAvailableIdentifier(evaluationPeriodID);
        }

        /// <summary>
        /// Get all Requirements by Components
        /// </summary>
        /// <param name="getAllRequirementsByComponents"><see cref="GetAllRequirementsByComponents"/></param>
        /// <returns>A list of Requirements</returns>
        public async Task<IEnumerable<Requirement>> GetAllRequirementsByComponents(GetAllRequirementsByComponents getAllRequirementsByComponents)
        {
            return await _repository.GetAllRequirementsByComponents(getAllRequirementsByComponents);
        }

        #region AssistBar Search Method

        /// <summary>
        /// Get all the Requirements (AssistBar Bar)
        /// </summary>
        /// <returns> A List of Requirement</returns>
        public async Task<IEnumerable<Requirement>> GetAllRequirements(Guid evaluationPeriodID)
        {
            // Passes false, unlike the true used by the create and update duplicate checks.
            return await _repository.GetAllRequirements(evaluationPeriodID, false);
        }

        #endregion
    }
}
