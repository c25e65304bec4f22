/*
 * Maintains the reference lists for risk assessment: standards, risk levels,
 * possibility-of-occurrence values and significance-of-effect values. It also keeps the map that
 * turns a pair of the last two into a risk level. Each list follows one pattern. Create rejects a
 * blank or already used name, and reads by GUID or by name reject empty input. Update skips work
 * when the name is unchanged and otherwise refuses a name held by another row. Delete, list,
 * batch, swap and map calls go straight to the default repository.
 */
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Logic.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public class DefaultService : IDefaultService
    {
        private readonly IDefaultRepository _repository;

        public DefaultService(IDefaultRepository repository)
        {
            _repository = repository;
        }

        public async Task<Standard> CreateStandard(NewStandard newStandard)
        {
            // Names are checked before the lookup; an empty or whitespace name throws
            // ArgumentNullException named after the Name property.
            if (newStandard.Name.IsNullOrWhiteSpace())
                throw new ArgumentNullException(nameof(newStandard.Name));

            // Any standard that the repository's name lookup returns blocks the create.
            var standard = await _repository.GetStandardByName(newStandard.Name);
            if (standard != null)
            {
                throw new Exception("Standard already exists");
            }

            return await _repository.CreateStandard(newStandard);
        }

        /// <summary>
        /// Soft delete is the default. The flag goes to the repository unchanged, and nothing here
        /// checks whether the standard is still in use.
        /// </summary>
        public async Task DeleteStandard(Guid id, bool softDelete = true)
        {
            await _repository.DeleteStandard(id, softDelete);
        }

        public async Task<IEnumerable<Standard>> GetAllStandards()
        {
            return await _repository.GetAllStandards();
        }

        public async Task<Standard> GetStandard(Guid id)
        {
            // Guid.Empty is treated as no ID and rejected before the repository is called.
            if (id == Guid.Empty)
                throw new ArgumentNullException(nameof(id));

            return await _repository.GetStandard(id);
        }

        public async Task<Standard> GetStandard(string name)
        { 
            if (name.IsNullOrWhiteSpace())
                throw new ArgumentNullException(nameof(name));

            return await _repository.GetStandardByName(name);
        }

        public async Task UpdateStandard(UpdateStandard standard)
        {
            // Update order: find by ID, where a missing ID throws InvalidOperationException. Then
            // return early if the name is unchanged, refuse the new name if any standard already
            // holds it, and only then write.
            var existingStandard = await _repository.GetStandard(standard.ID);
            if (existingStandard != null)
            {
                if (existingStandard.Name.Equals(standard.Name))
                {
                    // This early return skips the repository entirely, so an update whose name
                    // matches the stored one saves none of its other fields.
                    return;
                }
            }
            else
            {
                throw new InvalidOperationException($"Unable to find standard: {standard.ID}");
            }

            // The same variable is reused for the name lookup. The unchanged-name case has already
            // returned, so any hit here belongs to a different standard.
            existingStandard = await _repository.GetStandardByName(standard.Name);
            if (existingStandard != null)
            {
                throw new Exception("Standard with that name already exists");
            }
            
            await _repository.UpdateStandard(standard);

        }
        /// <summary>
        /// Risk levels follow the standard pattern: blank names are rejected and an existing name
        /// blocks the create.
        /// </summary>
        public async Task<RiskLevel> CreateRiskLevel(NewRiskLevel newRiskLevel)
        {
            if (newRiskLevel.Name.IsNullOrWhiteSpace())
                throw new ArgumentNullException(nameof(newRiskLevel.Name));

            var riskLevel = await _repository.GetRiskLevelByName(newRiskLevel.Name);
            if (riskLevel != null)
            {
                throw new Exception("RiskLevel already exists");
            }

            return await _repository.CreateRiskLevel(newRiskLevel);
        }

        public async Task DeleteRiskLevel(Guid id, bool softDelete = true)
        {
            await _repository.DeleteRiskLevel(id, softDelete);
        }

        public async Task<IEnumerable<RiskLevel>> GetAllRiskLevels()
        {
            return await _repository.GetAllRiskLevels();
        }

        public async Task<RiskLevel> GetRiskLevel(Guid id)
        {
            if (id == Guid.Empty)
                throw new ArgumentNullException(nameof(id));

            return await _repository.GetRiskLevel(id);
        }

        public async Task<RiskLevel> GetRiskLevel(string name)
        { 
            if (name.IsNullOrWhiteSpace())
                throw new ArgumentNullException(nameof(name));

            return await _repository.GetRiskLevelByName(name);
        }

        public async Task UpdateRiskLevel(UpdateRiskLevel riskLevel)
        {
            // Unlike UpdateStandard, no exception is thrown here when no risk level has this ID;
            // the code goes on to the name check and the repository update.
            var existingRiskLevel = await _repository.GetRiskLevel(riskLevel.ID);
            if (existingRiskLevel != null)
            {
                if (existingRiskLevel.Name.Equals(riskLevel.Name))
                {
                    return;
                }
            }

            // Reached only when the name differs or the ID was not found; any level already
            // holding the new name blocks the change.
            existingRiskLevel = await _repository.GetRiskLevelByName(riskLevel.Name);
            if (existingRiskLevel != null)
            {
                throw new Exception("RiskLevel with that name already exists");
            }
            
            await _repository.UpdateRiskLevel(riskLevel);
        }

        /// <summary>
        /// Batch updates skip the per-item name checks and pass the whole set to the repository.
        /// </summary>
        public async Task BatchUpdateRiskLevels(IEnumerable<UpdateRiskLevel> riskLevels)
        {
            await _repository.BatchUpdateRiskLevels(riskLevels);
        }

        /// <summary>
        /// Both IDs go to the repository unchecked; empty GUIDs are not filtered here.
        /// </summary>
        public async Task SwapRiskLevelType(Guid swapFrom, Guid swapTo)
        {
            await _repository.SwapRiskLevelType(swapFrom, swapTo);
        }

        public async Task<IEnumerable<ComplexRiskLevelMap>> GetAllComplexRiskLevelMaps()
        {
            return await _repository.GetAllComplexRiskLevelMaps();
        }

        /// <summary>
        /// Asks the repository for the risk level mapped to this pair of possibility-of-occurrence
        /// and significance-of-effect IDs; neither ID is checked for Guid.Empty.
        /// </summary>
        public async Task<RiskLevel> MapComplexRiskLevel(Guid possibilityOfOccurrenceId, Guid significanceOfEffectId)
        {
            return await _repository.MapComplexRiskLevel(possibilityOfOccurrenceId, significanceOfEffectId);
        }

        public async Task UpdateComplexRiskLevelMap(UpdateComplexRiskLevelMap complexRiskLevelMap)
        {
            await _repository.UpdateComplexRiskLevelMap(complexRiskLevelMap);
        }

        /// <summary>
        /// Map updates, single or batch, are not validated in this layer.
        /// </summary>
        public async Task BatchUpdateComplexRiskLevelMap(IEnumerable<UpdateComplexRiskLevelMap> updatedComplexRiskLevelMaps)
        {
            await _repository.BatchUpdateComplexRiskLevelMap(updatedComplexRiskLevelMaps);
        }

        /// <summary>
        /// Possibility-of-occurrence values use the same blank-name and duplicate-name checks as
        /// standards and risk levels.
        /// </summary>
        public async Task<PossibilityOfOccurrence> CreatePossibilityOfOccurrence(NewPossibilityOfOccurrence newPossibilityOfOccurrence)
        {
            if (newPossibilityOfOccurrence.Name.IsNullOrWhiteSpace())
                throw new ArgumentNullException(nameof(newPossibilityOfOccurrence.Name));

            var existingPossibilityOfOccurrence = await _repository.GetPossibilityOfOccurrenceByName(newPossibilityOfOccurrence.Name);
            if (existingPossibilityOfOccurrence != null)
            {
                throw new Exception("Possibility of occurrence already exists");
            }

            return await _repository.CreatePossibilityOfOccurrence(newPossibilityOfOccurrence);
        }

        public async Task DeletePossibilityOfOccurrence(Guid id, bool softDelete = true)
        {
            await _repository.DeletePossibilityOfOccurrence(id, softDelete);
        }

        public async Task<IEnumerable<PossibilityOfOccurrence>> GetAllPossibilityOfOccurrences()
        {
            return await _repository.GetAllPossibilityOfOccurrences();
        }

        public async Task<PossibilityOfOccurrence> GetPossibilityOfOccurrence(Guid id)
        {
            if (id == Guid.Empty)
                throw new ArgumentNullException(nameof(id));

            return await _repository.GetPossibilityOfOccurrence(id);
        }

        /// <summary>
        /// Name reads go through the same ByName lookup that create and update use for their
        /// duplicate checks.
        /// </summary>
        public async Task<PossibilityOfOccurrence> GetPossibilityOfOccurrence(string name)
        {
            if (name.IsNullOrWhiteSpace())
                throw new ArgumentNullException(nameof(name));

            return await _repository.GetPossibilityOfOccurrenceByName(name);
        }

        public async Task UpdatePossibilityOfOccurrence(UpdatePossibilityOfOccurrence possibilityOfOccurrence)
        {
            // As with risk levels, a missing ID is not an error here; only an unchanged name
            // returns early.
            var existingPossibilityOfOccurrence = await _repository.GetPossibilityOfOccurrence(possibilityOfOccurrence.ID);
            if (existingPossibilityOfOccurrence != null)
            {
                if (existingPossibilityOfOccurrence.Name.Equals(possibilityOfOccurrence.Name))
                {
                    return;
                }
            }

            // A name already held by any row rejects the update.
            existingPossibilityOfOccurrence = await _repository.GetPossibilityOfOccurrenceByName(possibilityOfOccurrence.Name);
            if (existingPossibilityOfOccurrence != null)
            {
                throw new Exception("Possibility of occurrence with that name already exists");
            }
            
            await _repository.UpdatePossibilityOfOccurrence(possibilityOfOccurrence);
        }

        /// <summary>
        /// The batch update sends the list as given, without the name checks of the single update.
        /// </summary>
        public async Task BatchUpdatePossibilityOfOccurrences(IEnumerable<UpdatePossibilityOfOccurrence> possibilityOfOccurrences)
        {
            await _repository.BatchUpdatePossibilityOfOccurrences(possibilityOfOccurrences);
        }


        /// <summary>
        /// Significance-of-effect values repeat the same create checks: a non-blank name and no
        /// existing row with that name.
        /// </summary>
        public async Task<SignificanceOfEffect> CreateSignificanceOfEffect(NewSignificanceOfEffect newSignificanceOfEffect)
        {
            if (newSignificanceOfEffect.Name.IsNullOrWhiteSpace())
                throw new ArgumentNullException(nameof(newSignificanceOfEffect.Name));

            var existingSignificanceOfEffect = await _repository.GetSignificanceOfEffectByName(newSignificanceOfEffect.Name);
            if (existingSignificanceOfEffect != null)
            {
                throw new Exception("Significance of effect already exists");
            }

            return await _repository.CreateSignificanceOfEffect(newSignificanceOfEffect);
        }

        public async Task DeleteSignificanceOfEffect(Guid id, bool softDelete = true)
        {
            await _repository.DeleteSignificanceOfEffect(id, softDelete);
        }

        public async Task<IEnumerable<SignificanceOfEffect>> GetAllSignificanceOfEffects()
        {
            return await _repository.GetAllSignificanceOfEffects();
        }

        public async Task<SignificanceOfEffect> GetSignificanceOfEffect(Guid id)
        {
            if (id == Guid.Empty)
                throw new ArgumentNullException(nameof(id));

            return await _repository.GetSignificanceOfEffect(id);
        }

        public async Task<SignificanceOfEffect> GetSignificanceOfEffect(string name)
        {
            if (name.IsNullOrWhiteSpace())
                throw new ArgumentNullException(nameof(name));

            return await _repository.GetSignificanceOfEffectByName(name);
        }

        public async Task UpdateSignificanceOfEffect(UpdateSignificanceOfEffect significanceOfEffect)
        {
            // Same update flow as possibility of occurrence: a missing ID falls through, an
            // unchanged name returns early, and a name already taken throws.
            var existingSignificanceOfEffect = await _repository.GetSignificanceOfEffect(significanceOfEffect.ID);
            if (existingSignificanceOfEffect != null)
            {
                if (existingSignificanceOfEffect.Name.Equals(significanceOfEffect.Name))
                {
                    return;
                }
            }

            existingSignificanceOfEffect = await _repository.GetSignificanceOfEffectByName(significanceOfEffect.Name);
            if (existingSignificanceOfEffect != null)
            {
                throw new Exception("Significance of effect with that name already exists");
            }
            
            await _repository.UpdateSignificanceOfEffect(significanceOfEffect);
        }

        /// <summary>
        /// Like the other batch updates, no per-item validation runs before the repository call.
        /// </summary>
        public async Task BatchUpdateSignificanceOfEffects(IEnumerable<UpdateSignificanceOfEffect> significanceOfEffects)
        {
            await _repository.BatchUpdateSignificanceOfEffects(significanceOfEffects);
        }
    }
}
