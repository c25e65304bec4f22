/*
 * Applies business rules to standards, risk levels, complex risk level maps, possibilities of
 * occurrence and significances of effect, then hands each call to IDefaultRepository, which does
 * all storage work. Reads and the swap call pass straight through. Creates and updates first ask
 * the repository whether the entity's type is already taken. Deletes first ask whether the record
 * is protected or still referenced, and map updates first check that a risk level is set. A failed
 * check throws ConflictException with a message looked up by one of the key constants, and the
 * repository write is not reached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Localization;
using LinqExtensions = System.Linq.Enumerable;

namespace GALBERIX.ISQM.Logic
{
    public class DefaultService : IDefaultService
    {
        /// <summary>
        /// These are resource keys, not display text. Each is resolved through _localizer when the
        /// exception is thrown, so the ConflictException message follows the current culture.
        /// </summary>
        private const string RELATED_ITEMS_FOUND = "RELATED_ITEMS_FOUND";
        private const string TEXT_NO_RISK_LEVEL_SET = "TEXT_NO_RISK_LEVEL_SET";
        private const string TEXT_DUPLICATE_TYPE = "TEXT_DUPLICATE_TYPE";
        private const string TEXT_REMOVAL_FORBIDDEN = "TEXT_REMOVAL_FORBIDDEN";
        private const string TEXT_RISK_REMOVAL_FORBIDDEN = "TEXT_RISK_REMOVAL_FORBIDDEN";

        /// <summary>
        /// Holds every query and write. This class keeps no data of its own beyond this and the
        /// localizer.
        /// </summary>
        private readonly IDefaultRepository _repository;
        private IStringLocalizer<DefaultService> _localizer;

        public DefaultService(IStringLocalizer<DefaultService> localizer,
            IDefaultRepository repository)
        {
            _localizer = localizer;
            _repository = repository;
        }

        public async Task<Standard> CreateStandard(NewStandard newStandard)
        {
            return await _repository.CreateStandard(newStandard);
        }

        public async Task<IEnumerable<Standard>> GetAllStandards()
        {
            return await _repository.GetAllStandards();
        }

        /// <summary>
        /// The related-items check runs first, so a standard that is still referenced is never
        /// deleted, soft or hard. softDelete is forwarded unchanged and defaults to true.
        /// </summary>
        public async Task DeleteStandard(Guid id, bool softDelete = true)
        {
            if (await _repository.StandardHasRelatedItems(id))
                throw new ConflictException(_localizer[RELATED_ITEMS_FOUND]);

            await _repository.DeleteStandard(id, softDelete);
        }

        public async Task<Standard> GetStandard(Guid id)
        {
            return await _repository.GetStandard(id);
        }

        public async Task<Standard> GetStandard(string name)
        {
            return await _repository.GetStandard(name);
        }

        public async Task UpdateStandard(UpdateStandard standard)
        {
            await _repository.UpdateStandard(standard);
        }

        public async Task<RiskLevel> CreateRiskLevel(NewRiskLevel newRiskLevel)
        {
            // Create, single update and batch update all use the same duplicate-type check,
            // overloaded on each input shape. A type value already used by another risk level is
            // rejected before anything is written.
            bool isValid = await _repository.RiskLevelTypeIsNotInUse(newRiskLevel);
            if (!isValid)
                throw new ConflictException(_localizer[TEXT_DUPLICATE_TYPE]);

            return await _repository.CreateRiskLevel(newRiskLevel);
        }

        public async Task<IEnumerable<RiskLevel>> GetAllRiskLevels()
        {
            return await _repository.GetAllRiskLevels();
        }

        public async Task DeleteRiskLevel(Guid id, bool softDelete = true)
        {
            // There are two guards, in this order. A base risk level is refused first, reported
            // with the related-items message. Then a risk level with related items is refused with
            // the risk-removal message. The delete is issued only when both pass.
            if (await _repository.RiskLevelIsBase(id))
                throw new ConflictException(_localizer[RELATED_ITEMS_FOUND]);

            if (await _repository.RiskLevelHasRelatedItems(id))
                throw new ConflictException(_localizer[TEXT_RISK_REMOVAL_FORBIDDEN]);

            await _repository.DeleteRiskLevel(id, softDelete);
        }

        public async Task<RiskLevel> GetRiskLevel(Guid id)
        {
            return await _repository.GetRiskLevel(id);
        }

        public async Task<RiskLevel> GetRiskLevel(string name)
        {
            return await _repository.GetRiskLevel(name);
        }

        public async Task UpdateRiskLevel(UpdateRiskLevel riskLevel)
        {
            bool isValid = await _repository.RiskLevelTypeIsNotInUse(riskLevel);
            if (!isValid)
                throw new ConflictException(_localizer[TEXT_DUPLICATE_TYPE]);

            await _repository.UpdateRiskLevel(riskLevel);
        }

        public async Task BatchUpdateRiskLevels(IEnumerable<UpdateRiskLevel> riskLevels)
        {
            // The whole collection is validated in one repository call, so a single duplicate type
            // rejects the batch before any of its items are updated.
            bool isValid = await _repository.RiskLevelTypeIsNotInUse(riskLevels);
            if (!isValid)
                throw new ConflictException(_localizer[TEXT_DUPLICATE_TYPE]);

            await _repository.BatchUpdateRiskLevels(riskLevels);
        }

        public async Task SwapRiskLevelType(Guid swapFrom, Guid swapTo)
        {
            // No duplicate or existence checks are made here; the repository alone handles the
            // swap between the two ids.
            await _repository.SwapRiskLevelType(swapFrom, swapTo);
        }


        public async Task<IEnumerable<ComplexRiskLevelMap>> GetAllComplexRiskLevelMaps()
        {
            return await _repository.GetAllComplexRiskLevelMaps();
        }

        public async Task<RiskLevel> MapComplexRiskLevel(Guid possibilityOfOccurrenceId, Guid significanceOfEffectId)
        {
            // Looks up the risk level stored for the pair of a possibility-of-occurrence id and a
            // significance-of-effect id. What comes back when no map exists for that pair is
            // decided by the repository.
            return await _repository.MapComplexRiskLevel(possibilityOfOccurrenceId, significanceOfEffectId);
        }

        public async Task UpdateComplexRiskLevelMap(UpdateComplexRiskLevelMap complexRiskLevelMap)
        {
            // A map must point at a risk level. Both the empty Guid and the IsNull extension's
            // check lead to a ConflictException before the write.
            if (complexRiskLevelMap.RiskLevelId.Equals(Guid.Empty) || complexRiskLevelMap.RiskLevelId.IsNull())
                throw new ConflictException(_localizer[TEXT_NO_RISK_LEVEL_SET]);

            await _repository.UpdateComplexRiskLevelMap(complexRiskLevelMap);
        }

        public async Task BatchUpdateComplexRiskLevelMap(IEnumerable<UpdateComplexRiskLevelMap> updatedComplexRiskLevelMaps)
        {
            // If any single map in the batch lacks a risk level, the whole batch is refused. An
            // empty sequence passes the check and is handed to the repository as is.
            if (LinqExtensions.Any(updatedComplexRiskLevelMaps, updatedComplexRiskLevelMap => updatedComplexRiskLevelMap.RiskLevelId.Equals(Guid.Empty) || updatedComplexRiskLevelMap.RiskLevelId.IsNull()))
                throw new ConflictException(_localizer[TEXT_NO_RISK_LEVEL_SET]);

            await _repository.BatchUpdateComplexRiskLevelMap(updatedComplexRiskLevelMaps);
        }

        public async Task<PossibilityOfOccurrence> CreatePossibilityOfOccurrence(NewPossibilityOfOccurrence newPossibilityOfOccurrence)
        {
            bool isValid = await _repository.PossibilityOfOccurrenceTypeIsNotInUse(newPossibilityOfOccurrence);
            if (!isValid)
                throw new ConflictException(_localizer[TEXT_DUPLICATE_TYPE]);

            return await _repository.CreatePossibilityOfOccurrence(newPossibilityOfOccurrence);
        }

        public async Task<IEnumerable<PossibilityOfOccurrence>> GetAllPossibilityOfOccurrences()
        {
            return await _repository.GetAllPossibilityOfOccurrences();
        }

        public async Task DeletePossibilityOfOccurrence(Guid id, bool softDelete = true)
        {
            // The minimum-remaining check comes before the related-items check. Deleting one of
            // the last allowed entries therefore reports the removal-forbidden message, even if
            // that entry is also referenced.
            if (!await _repository.HasMinimumRemainingPossibilityOfOccurrences(id))
                throw new ConflictException(_localizer[TEXT_REMOVAL_FORBIDDEN]);

            if (await _repository.PossibilityOfOccurrenceHasRelatedItems(id))
                throw new ConflictException(_localizer[RELATED_ITEMS_FOUND]);

            await _repository.DeletePossibilityOfOccurrence(id, softDelete);
        }

        public async Task<PossibilityOfOccurrence> GetPossibilityOfOccurrence(Guid id)
        {
            return await _repository.GetPossibilityOfOccurrence(id);
        }

        public async Task<PossibilityOfOccurrence> GetPossibilityOfOccurrence(string name)
        {
            return await _repository.GetPossibilityOfOccurrence(name);
        }

        public async Task UpdatePossibilityOfOccurrence(UpdatePossibilityOfOccurrence possibilityOfOccurrence)
        {
            bool isValid = await _repository.PossibilityOfOccurrenceTypeIsNotInUse(possibilityOfOccurrence);
            if (!isValid)
                throw new ConflictException(_localizer[TEXT_DUPLICATE_TYPE]);

            await _repository.UpdatePossibilityOfOccurrence(possibilityOfOccurrence);
        }

        public async Task BatchUpdatePossibilityOfOccurrences(IEnumerable<UpdatePossibilityOfOccurrence> possibilityOfOccurrences)
        {
            // Type clashes are checked across the full set in one call, so a clash stops the batch
            // before any of it is written.
            bool isValid = await _repository.PossibilityOfOccurrenceTypeIsNotInUse(possibilityOfOccurrences);
            if (!isValid)
                throw new ConflictException(_localizer[TEXT_DUPLICATE_TYPE]);

            await _repository.BatchUpdatePossibilityOfOccurrences(possibilityOfOccurrences);
        }

        public async Task<SignificanceOfEffect> CreateSignificanceOfEffect(NewSignificanceOfEffect newSignificanceOfEffect)
        {
            bool isValid = await _repository.SignificanceOfEffectTypeIsNotInUse(newSignificanceOfEffect);
            if (!isValid)
                throw new ConflictException(_localizer[TEXT_DUPLICATE_TYPE]);

            return await _repository.CreateSignificanceOfEffect(newSignificanceOfEffect);
        }

        public async Task<IEnumerable<SignificanceOfEffect>> GetAllSignificanceOfEffects()
        {
            return await _repository.GetAllSignificanceOfEffects();
        }

        public async Task DeleteSignificanceOfEffect(Guid id, bool softDelete = true)
        {
            // This is the same two-step guard as for possibilities of occurrence. Removal must
            // leave the repository's required minimum in place, and then the entry must have no
            // related items.
            if (!await _repository.HasMinimumRemainingSignificanceOfEffects(id))
                throw new ConflictException(_localizer[TEXT_REMOVAL_FORBIDDEN]);

            if (await _repository.SignificanceOfEffectHasRelatedItems(id))
                throw new ConflictException(_localizer[RELATED_ITEMS_FOUND]);

            await _repository.DeleteSignificanceOfEffect(id, softDelete);
        }

        public async Task<SignificanceOfEffect> GetSignificanceOfEffect(Guid id)
        {
            return await _repository.GetSignificanceOfEffect(id);
        }

        public async Task<SignificanceOfEffect> GetSignificanceOfEffect(string name)
        {
            return await _repository.GetSignificanceOfEffect(name);
        }

        public async Task UpdateSignificanceOfEffect(UpdateSignificanceOfEffect significanceOfEffect)
        {
            bool isValid = await _repository.SignificanceOfEffectTypeIsNotInUse(significanceOfEffect);
            if (!isValid)
                throw new ConflictException(_localizer[TEXT_DUPLICATE_TYPE]);

            await _repository.UpdateSignificanceOfEffect(significanceOfEffect);
        }

        public async Task BatchUpdateSignificanceOfEffects(IEnumerable<UpdateSignificanceOfEffect> significanceOfEffects)
        {
            // As with the other batches, one type clash anywhere in the collection blocks every
            // update in it.
            bool isValid = await _repository.SignificanceOfEffectTypeIsNotInUse(significanceOfEffects);
            if (!isValid)
                throw new ConflictException(_localizer[TEXT_DUPLICATE_TYPE]);

            await _repository.BatchUpdateSignificanceOfEffects(significanceOfEffects);
        }
    }
}
