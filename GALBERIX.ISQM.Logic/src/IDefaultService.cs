/*
 * Declares the reference data: standards, risk levels, possibility-of-occurrence and
 * significance-of-effect scales, and the complex risk level map. Every kind except the map can be
 * created, listed, read by ID or by name, updated and deleted. Risk levels and both scales also
 * take batch updates.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IDefaultService
    {
        Task<Standard> CreateStandard(NewStandard newStandard);
        /// <summary>
        /// softDelete defaults to true, the same value as ServiceConstants.DefaultSoftDelete, so a
        /// hard delete has to pass false; the other delete methods here use the same default.
        /// </summary>
        Task DeleteStandard(Guid id, bool softDelete = true);
        Task<IEnumerable<Standard>> GetAllStandards();
        Task<Standard> GetStandard(Guid id);
        Task<Standard> GetStandard(string name);
        Task UpdateStandard(UpdateStandard standard);
        Task<RiskLevel> CreateRiskLevel(NewRiskLevel newRiskLevel);
        Task DeleteRiskLevel(Guid id, bool softDelete = true);
        Task<IEnumerable<RiskLevel>> GetAllRiskLevels();
        Task<RiskLevel> GetRiskLevel(Guid id);
        Task<RiskLevel> GetRiskLevel(string name);
        Task UpdateRiskLevel(UpdateRiskLevel riskLevel);
        Task BatchUpdateRiskLevels(IEnumerable<UpdateRiskLevel> riskLevels);
        /// <summary>
        /// Takes two risk level IDs, the one to swap from first and the one to swap to second.
        /// </summary>
        Task SwapRiskLevelType(Guid swapFrom, Guid swapTo);
        /// <summary>
        /// The map has no create or delete here. Its entries can only be listed, looked up by pair,
        /// or updated one at a time or in a batch.
        /// </summary>
        Task<IEnumerable<ComplexRiskLevelMap>> GetAllComplexRiskLevelMaps();
        /// <summary>
        /// Returns the risk level for one pair made of a possibility-of-occurrence ID and a
        /// significance-of-effect ID, in that argument order.
        /// </summary>
        Task<RiskLevel> MapComplexRiskLevel(Guid possibilityOfOccurrenceId, Guid significanceOfEffectId);
        Task UpdateComplexRiskLevelMap(UpdateComplexRiskLevelMap complexRiskLevelMap);
        Task BatchUpdateComplexRiskLevelMap(IEnumerable<UpdateComplexRiskLevelMap> updatedComplexRiskLevelMaps);
        Task<PossibilityOfOccurrence> CreatePossibilityOfOccurrence(NewPossibilityOfOccurrence newPossibilityOfOccurrence);
        Task DeletePossibilityOfOccurrence(Guid id, bool softDelete = true);
        Task<IEnumerable<PossibilityOfOccurrence>> GetAllPossibilityOfOccurrences();
        Task<PossibilityOfOccurrence> GetPossibilityOfOccurrence(Guid id);
        Task<PossibilityOfOccurrence> GetPossibilityOfOccurrence(string name);
        Task UpdatePossibilityOfOccurrence(UpdatePossibilityOfOccurrence possibilityOfOccurrence);
        Task BatchUpdatePossibilityOfOccurrences(IEnumerable<UpdatePossibilityOfOccurrence> possibilityOfOccurrences);
        Task<SignificanceOfEffect> CreateSignificanceOfEffect(NewSignificanceOfEffect newSignificanceOfEffect);
        Task DeleteSignificanceOfEffect(Guid id, bool softDelete = true);
        Task<IEnumerable<SignificanceOfEffect>> GetAllSignificanceOfEffects();
        Task<SignificanceOfEffect> GetSignificanceOfEffect(Guid id);
        Task<SignificanceOfEffect> GetSignificanceOfEffect(string name);
        Task UpdateSignificanceOfEffect(UpdateSignificanceOfEffect significanceOfEffect);
        Task BatchUpdateSignificanceOfEffects(IEnumerable<UpdateSignificanceOfEffect> significanceOfEffects);
    }
}
