/*
 * Applies the rules for risks in an evaluation period before delegating storage to
 * IRiskRepository. Every write checks that the period is not frozen. Creates and updates take the
 * period from the input, while deletes and restores take it from the stored risk. Creates and
 * updates also require a primary owner, a reason whenever a deactivation date is given, and a name
 * not already used in the period. When the complex-risks application setting is on, they also
 * require an effect significance and an occurrence possibility. Reads pass straight through.
 */
namespace GALBERIX.ISQM.Logic
{
    using GALBERIX.ISQM.Core.Exceptions;
    using GALBERIX.ISQM.Core.Extensions;
    using GALBERIX.ISQM.Core.Resources;
    using GALBERIX.ISQM.Data;
    using GALBERIX.ISQM.Domain;
    using GALBERIX.ISQM.Domain.Create;
    using GALBERIX.ISQM.Domain.Update;
    using Microsoft.Extensions.Localization;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class RiskService : IRiskService
    {
        private readonly IRiskRepository _repository;
        private readonly IEvaluationPeriodRepository _evaluationPeriodRepository;
        private readonly IApplicationSettingRepository _applicationSettingRepository;

        #region Dependency Injection

        /// <summary>
        /// Constructor for the <c>RiskService</c> object which initializes the local repository object.
        /// </summary>
        public RiskService(IRiskRepository repository, IStringLocalizer<RiskService> localizer
            , IStringLocalizer<SharedTranslations> sharedLocalizer, IEvaluationPeriodRepository evaluationPeriodRepository
            , IApplicationSettingRepository applicationSettingRepository)
        {
            this._repository = repository;
            this._localizer = localizer;
            this._sharedLocalizer = sharedLocalizer;
            this._evaluationPeriodRepository = evaluationPeriodRepository;
            this._applicationSettingRepository = applicationSettingRepository;
        }

        #endregion

        /// <summary>
        /// Own and shared localizers, set only in the constructor. The missing effect and
        /// occurrence messages are read from the shared one.
        /// </summary>
        private IStringLocalizer<RiskService> _localizer;
        private IStringLocalizer<SharedTranslations> _sharedLocalizer;
        private const string TEXT_NO_PRIMARY_OWNER = "TEXT_NO_PRIMARY_OWNER";
        private const string RELATED_ITEMS_FOUND = "RELATED_ITEMS_FOUND";
        private const string TEXT_NAME_TAKEN = "TEXT_NAME_TAKEN";
        private const string TEXT_DEACTIVATION_REASON_REQUIRED = "TEXT_DEACTIVATION_REASON_REQUIRED";
        private const string TEXT_MISSING_OCCURENCE = "TEXT_MISSING_OCCURENCE";
        private const string TEXT_MISSING_EFFECT = "TEXT_MISSING_EFFECT";

        public async Task<Risk> CreateRisk(NewRisk newRisk)
        {
            await this._evaluationPeriodRepository.ValidateIsNotFrozen(newRisk.EvaluationPeriodID);
            // All is true for an empty owner list, so a risk with no owners fails here.
            if (newRisk.Owners.All(owner => !owner.IsPrimary)) { throw new UpdateConflictException(this._localizer[TEXT_NO_PRIMARY_OWNER]); }
            // A deactivation date without a reason is refused, judged by the IsNullOrWhiteSpace
            // extension on both fields. A reason with no date passes.
            if (!newRisk.DeactivationDate.IsNullOrWhiteSpace() && newRisk.DeactivationReason.IsNullOrWhiteSpace()) { throw new UpdateConflictException(this._localizer[TEXT_DEACTIVATION_REASON_REQUIRED]); }
            List<Risk> trimmedExistingRisks = this._repository.GetAllRisks(newRisk.EvaluationPeriodID, true).Result.ToList();
            // The comparison is ordinal and case-sensitive, so names differing only by case do not
            // clash.
            if (trimmedExistingRisks.Any(risk => risk.Name.Equals(newRisk.Name))) { throw new UpdateConflictException(this._sharedLocalizer[TEXT_NAME_TAKEN, newRisk.Name]); }
            // The setting is fetched from the repository on every call rather than held by this
            // service.
            if(await _applicationSettingRepository.HasComplexRisks())
            {
                // Effect is checked before occurrence, so a risk missing both reports only the
                // effect message.
                if (newRisk.SignificanceOfEffectID.IsNull()) { throw new UpdateConflictException(this._sharedLocalizer[TEXT_MISSING_EFFECT]); }
                if (newRisk.PossibilityOfOccurrenceID.IsNull()) { throw new UpdateConflictException(this._sharedLocalizer[TEXT_MISSING_OCCURENCE]); }
            }
            return await this._repository.CreateRisk(newRisk);
        }

        public async Task<IEnumerable<Risk>> BatchCreateRisks(IEnumerable<NewRisk> newRisks)
        {
            // First throws on an empty batch before any repository call. Only the first item's
            // period is checked, and the per-item rules of CreateRisk are not applied.
            var firstItem = newRisks.First();
            await this._evaluationPeriodRepository.ValidateIsNotFrozen(firstItem.EvaluationPeriodID);
            return await this._repository.BatchCreateRisks(newRisks);
        }

        public async Task DeleteRisk(Guid id, bool softDelete = true)
        {
            // The period comes from the stored risk, so the risk must be loaded before the frozen
            // check.
            var item = await this._repository.GetRisk(id);
            await this._evaluationPeriodRepository.ValidateIsNotFrozen(item.EvaluationPeriodID);
            // A risk with related items is refused and kept, for soft and hard deletes alike.
            if (await this._repository.HasRelatedItems(id)) { throw new ConflictException(this._localizer[RELATED_ITEMS_FOUND]); }
            await this._repository.DeleteRisk(id, softDelete);
        }

        public async Task RestoreRisk(Guid id)
        {
            var item = await this._repository.GetRisk(id);
            await this._evaluationPeriodRepository.ValidateIsNotFrozen(item.EvaluationPeriodID);
            await this._repository.RestoreRisk(id);
        }

        public async Task<Risk> GetRisk(Guid id)
        {
            return await this._repository.GetRisk(id);
        }

        public async Task UpdateRisk(UpdateRisk updateRisk)
        {
            await this._evaluationPeriodRepository.ValidateIsNotFrozen(updateRisk.EvaluationPeriodID);
            if (updateRisk.Owners.All(owner => !owner.IsPrimary)) { throw new UpdateConflictException(this._localizer[TEXT_NO_PRIMARY_OWNER]); }
            if (!updateRisk.DeactivationDate.IsNullOrWhiteSpace() && updateRisk.DeactivationReason.IsNullOrWhiteSpace()) { throw new UpdateConflictException(this._localizer[TEXT_DEACTIVATION_REASON_REQUIRED]); }
            List<Risk> trimmedExistingRisks = this._repository.GetAllRisks(updateRisk.EvaluationPeriodID, true).Result.ToList();

            // First throws if the ID is not among the period's risks. Example: renaming "A" to "B"
            // when "B" exists throws, but keeping "A" skips the clash check.
            bool nameChanged = updateRisk.Name != trimmedExistingRisks.First(x => x.ID == updateRisk.ID).Name;
            if (nameChanged)
            {
                if (trimmedExistingRisks.Any(risk => risk.Name.Equals(updateRisk.Name))) { throw new UpdateConflictException(this._sharedLocalizer[TEXT_NAME_TAKEN, updateRisk.Name]); }
            }
            // This runs after the name rule, so a name clash is reported before a missing effect
            // or occurrence.
            if (await _applicationSettingRepository.HasComplexRisks())
            {
                if (updateRisk.SignificanceOfEffectID.IsNull()) { throw new UpdateConflictException(this._sharedLocalizer[TEXT_MISSING_EFFECT]); }
                if (updateRisk.PossibilityOfOccurrenceID.IsNull()) { throw new UpdateConflictException(this._sharedLocalizer[TEXT_MISSING_OCCURENCE]); }
            }
            await this._repository.UpdateRisk(updateRisk);
        }

        public async Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID)
        {
            return await this._repository.GetNextAvailableIdentifier(evaluationPeriodID);
        }

        public async Task<IEnumerable<Risk>> GetAllRisks(Guid evaluationPeriodID)
        {
            return await this._repository.GetAllRisks(evaluationPeriodID);
        }
    }
}
