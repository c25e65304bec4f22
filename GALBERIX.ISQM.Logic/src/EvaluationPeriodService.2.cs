/*
 * Manages the evaluation period lifecycle through the period repository. Frozen periods are
 * protected: update and delete first call ValidateIsNotFrozen, which also rejects an unknown ID.
 * Delete then refuses a locked period and runs the related-item validator before removing it.
 * Update also goes through the service caller's ValidateForUpdate. The current period is the one
 * with the latest PeriodEnd.
 */
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Logic.Extensions;
using GALBERIX.ISQM.Logic.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Service class for Evaluation Period
    /// </summary>
    public partial class EvaluationPeriodService : IEvaluationPeriodService
    {
        private readonly IEvaluationPeriodRepository _repository;
        /// <summary>
        /// Runs update validation for a period; it is called in UpdateEvaluationPeriod after the
        /// frozen check.
        /// </summary>
        private readonly IServiceCallerService _serviceCaller;

        public EvaluationPeriodService(
            IEvaluationPeriodRepository repository,
            IServiceCallerService serviceCaller)
        {
            _repository = repository;
            _serviceCaller = serviceCaller;
        }

        /// <summary>
        /// EvaluationPeriodService CreateEvaluationPeriod
        /// </summary>
        public async Task<EvaluationPeriod> CreateEvaluationPeriod(NewEvaluationPeriod newEvaluationPeriod)
        {
            // A new period needs a non-blank name without the " - " sequence and a start strictly
            // before its end. Example: "FY2024" passes, "2023 - 2024" fails, and a start equal to
            // the end fails.
            if (newEvaluationPeriod.Name.IsNullOrWhiteSpace()
                || newEvaluationPeriod.Name.Contains(" - ", StringComparison.InvariantCultureIgnoreCase)
                || newEvaluationPeriod.PeriodStart >= newEvaluationPeriod.PeriodEnd)
            {
                throw new Exception("New Evaluation Period not valid");
            }

            // Duplicate names are rejected through the repository's name lookup.
            var evalPeroid = await _repository.GetEvaluationPeriodByName(newEvaluationPeriod.Name);
            if (evalPeroid != null)
            {
                throw new Exception("Evaluation Period already exists");
            }

            return await _repository.CreateEvaluationPeriod(newEvaluationPeriod);
        }

        /// <summary>
        /// EvaluationPeriodService GetAllEvaluationPeriods
        /// </summary>
        public async Task<ReadAllEvaluationPeriods> GetAllEvaluationPeriods(int page = 0, int pageSize = 20, string searchParameters = null, EvaluationPeriodOrderBy orderBy = EvaluationPeriodOrderBy.YearEnded, bool isDescending = true)
        {
            // Page -1 becomes 0, size 0 becomes 20, size 500 becomes 300.
            if (page < 0) page = 0;

            if (pageSize <= 0) pageSize = 20;

            if (pageSize > 300) pageSize = 300; //Upper limit cap

            return await _repository.GetAllEvaluationPeriods(page, pageSize, searchParameters, orderBy, isDescending);
        }

        /// <summary>
        /// EvaluationPeriodService GetAllEvaluationPeriodList
        /// </summary>
        public async Task<IEnumerable<EvaluationPeriodListItem>> GetAllEvaluationPeriodList(bool isDescending = true, bool includeFrozen = true)
        {
            return await _repository.GetAllEvaluationPeriodList(isDescending, includeFrozen);
        }

        /// <summary>
        /// EvaluationPeriodService GetEvaluationPeriod
        /// </summary>
        public async Task<EvaluationPeriod> GetEvaluationPeriod(Guid id)
        {
            return await _repository.GetEvaluationPeriod(id);
        }

        /// <summary>
        /// EvaluationPeriodService UpdateEvaluationPeriod
        /// </summary>
        public async Task UpdateEvaluationPeriod(EvaluationPeriod evaluationPeriod)
        {
            // The frozen check comes first, so a frozen or missing period is refused before the
            // service caller's validation or any write.
            await ValidateIsNotFrozen(evaluationPeriod.ID);

            await _serviceCaller.ValidateForUpdate(evaluationPeriod);

            await _repository.UpdateEvaluationPeriod(evaluationPeriod);
        }

        /// <summary>
        /// EvaluationPeriodService FreezeEvaluationPeriod
        /// </summary>
        public async Task FreezeEvaluationPeriod(Guid id)
        {
            // Freezing and unfreezing are direct repository calls with no check of the current
            // state.
            await _repository.FreezeEvaluationPeriod(id);
        }

        /// <summary>
        /// EvaluationPeriodService DeleteEvaluationPeriod
        /// </summary>
        public async Task DeleteEvaluationPeriod(Guid id, bool softDelete = true)
        {
            // ValidateIsNotFrozen also throws for an unknown ID, so the following read can rely on
            // the period existing.
            await ValidateIsNotFrozen(id);

            EvaluationPeriod entity = await GetEvaluationPeriod(id);

            // A period with LockedBy set is being edited and cannot be deleted; this check comes
            // before the related-item validation.
            if (entity.LockedBy != null)
                throw new BusinessLogicException("Cannot delete because this evaluation period is being edited by another user");

            // If ValidateForDelete throws, nothing is deleted.
            var service = GetEvaluationPeriodDeleteService();

            await service.ValidateForDelete(id);

            await _repository.DeleteEvaluationPeriod(id, softDelete);
        }

        /// <summary>
        /// EvaluationPeriodService RestoreEvaluationPeriod
        /// </summary>
        public async Task RestoreEvaluationPeriod(Guid id)
        {
            await _repository.RestoreEvaluationPeriod(id);
        }

        /// <summary>
        /// EvaluationPeriodService RollEvaluationPeriodForward
        /// </summary>
        public async Task RollEvaluationPeriodForward(Guid fromId, Guid toId)
        {
            // Both IDs go to the repository unchecked, and the frozen rule is not applied here.
            await _repository.RollEvaluationPeriodForward(fromId, toId);
        }

        /// <summary>
        /// EvaluationPeriodService GetCurrentEvaluationPeriodId
        /// </summary>
        public async Task<Guid> GetCurrentEvaluationPeriodId()
        {
            // Frozen periods are included, and the list is re-sorted by PeriodEnd descending, so
            // the current period is the one that ends last. An empty list throws
            // InvalidOperationException.
            var current = (await GetAllEvaluationPeriodList(true))
                .OrderByDescending(f => f.PeriodEnd)
                .FirstOrDefault();

            if (current == null)
                throw new InvalidOperationException($"Current evaluation period does not exist");

            return current.ID;
        }

        /// <summary>
        /// EvaluationPeriodService ValidateIsNotFrozen
        /// </summary>
        public async Task ValidateIsNotFrozen(Guid id)
        { 
            var existing = await _repository.GetEvaluationPeriod(id);

            if(existing == null)
                throw new InvalidOperationException($"Evaluation period '{id}' does not exist");

            // Only a Frozen value of exactly true blocks the change.
            if (existing.Frozen == true)
                throw new BusinessLogicException("This change cannot be made because the prior year is frozen");

            return;
        }

        /// <summary>
        /// EvaluationPeriodService UnFreezeEvaluationPeriod
        /// </summary>
        public async Task UnFreezeEvaluationPeriod(Guid id)
        {
            await _repository.UnFreezeEvaluationPeriod(id);
        }
    }
}
