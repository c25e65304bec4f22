/*
 * Declares data access for standards, risk levels, the map from a possibility-of-occurrence and
 * significance-of-effect pair to a risk level, and the two scales that feed that map. Each list
 * has the same members: get-all, create, delete with a soft flag, lookup by Guid or by name, and
 * update. Each list also has bool queries a caller can check before a change. The
 * MapComplexRiskLevel overloads and MapComplexRiskLevels link the two scales to a risk level. The
 * one synchronous member builds notification text for item updates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;

namespace GALBERIX.ISQM.Data
{
    public interface IDefaultRepository
    {
        // Standards
        Task<IEnumerable<Standard>> GetAllStandards();
        /// <summary>
        /// Takes the NewStandard input model and returns a Standard instead of nothing, so a caller
        /// can use the result without a second GetStandard call.
        /// </summary>
        Task<Standard> CreateStandard(NewStandard newStandard);
        /// <summary>
        /// softDelete defaults to true, so a caller that passes only the id asks for a soft delete
        /// and must pass false to ask for anything else.
        /// </summary>
        Task DeleteStandard(Guid id, bool softDelete = true);
        Task<Standard> GetStandard(Guid id);
        /// <summary>
        /// The two GetStandard overloads differ only in key type, a Guid id or a text name.
        /// </summary>
        Task<Standard> GetStandard(string name);
        Task UpdateStandard(UpdateStandard standard);
        /// <summary>
        /// Returns a bool a caller can test before DeleteStandard; nothing in the signatures ties
        /// the two together, so keeping that order is up to the caller.
        /// </summary>
        Task<bool> StandardHasRelatedItems(Guid id);

        // RiskLevels
        Task<IEnumerable<RiskLevel>> GetAllRiskLevels();
        Task<RiskLevel> CreateRiskLevel(NewRiskLevel newRiskLevel);
        Task DeleteRiskLevel(Guid id, bool softDelete = true);
        Task<RiskLevel> GetRiskLevel(Guid id);
        Task<RiskLevel> GetRiskLevel(string name);
        Task UpdateRiskLevel(UpdateRiskLevel riskLevel);
        /// <summary>
        /// Batch form of UpdateRiskLevel, taking several UpdateRiskLevel models in one call.
        /// </summary>
        Task BatchUpdateRiskLevels(IEnumerable<UpdateRiskLevel> riskLevels);
        /// <summary>
        /// The argument order is swapFrom then swapTo, both Guids; with no result value, a caller
        /// learns of failure only through the task.
        /// </summary>
        Task SwapRiskLevelType(Guid swapFrom, Guid swapTo);
        Task<bool> RiskLevelHasRelatedItems(Guid id);
        Task<bool> RiskLevelIsBase(Guid id);
        /// <summary>
        /// These six overloads take a RiskLevel, an UpdateRiskLevel or a NewRiskLevel, each singly
        /// or as a sequence, so the same check can run before a create, an update or a batch update
        /// without converting types.
        /// </summary>
        Task<bool> RiskLevelTypeIsNotInUse(RiskLevel riskLevel);
        Task<bool> RiskLevelTypeIsNotInUse(UpdateRiskLevel riskLevel);
        Task<bool> RiskLevelTypeIsNotInUse(IEnumerable<UpdateRiskLevel> riskLevels);
        Task<bool> RiskLevelTypeIsNotInUse(NewRiskLevel riskLevel);
        Task<bool> RiskLevelTypeIsNotInUse(IEnumerable<NewRiskLevel> riskLevels);
        Task<bool> RiskLevelTypeIsNotInUse(IEnumerable<RiskLevel> riskLevels);

        // ComplexRiskLevelMaps
        Task<IEnumerable<ComplexRiskLevelMap>> GetAllComplexRiskLevelMaps();
        /// <summary>
        /// Three overloads reach a RiskLevel from the pair given as enum values, as ints or as
        /// Guids; in all three the possibility argument comes first and the significance argument
        /// second.
        /// </summary>
        Task<RiskLevel> MapComplexRiskLevel(PossibilityOfOccurrenceTypeEnum possibilityOfOccurrenceType, SignificanceOfEffectTypeEnum significanceOfEffectType);
        Task<RiskLevel> MapComplexRiskLevel(int possibilityOfOccurrenceInt, int significanceOfEffectTypeInt);
        Task<RiskLevel> MapComplexRiskLevel(Guid possibilityOfOccurrenceID, Guid significanceOfEffectID);
        /// <summary>
        /// Takes and returns a sequence of DTOModels.Risk, so a whole set of risks is handled in
        /// one call and comes back as the same type.
        /// </summary>
        Task<IEnumerable<DTOModels.Risk>> MapComplexRiskLevels(IEnumerable<DTOModels.Risk> risks);
        Task UpdateComplexRiskLevelMap(UpdateComplexRiskLevelMap complexRiskLevelMap);
        /// <summary>
        /// Batch form of UpdateComplexRiskLevelMap over several UpdateComplexRiskLevelMap models.
        /// </summary>
        Task BatchUpdateComplexRiskLevelMap(IEnumerable<UpdateComplexRiskLevelMap> updatedComplexRiskLevelMaps);

        // PossibilityOfOccurrences
        Task<IEnumerable<PossibilityOfOccurrence>> GetAllPossibilityOfOccurrences();
        Task<PossibilityOfOccurrence> CreatePossibilityOfOccurrence(NewPossibilityOfOccurrence newPossibilityOfOccurrence);
        Task DeletePossibilityOfOccurrence(Guid id, bool softDelete = true);
        Task<PossibilityOfOccurrence> GetPossibilityOfOccurrence(Guid id);
        Task<PossibilityOfOccurrence> GetPossibilityOfOccurrence(string name);
        Task UpdatePossibilityOfOccurrence(UpdatePossibilityOfOccurrence possibilityOfOccurrence);
        /// <summary>
        /// Batch form of UpdatePossibilityOfOccurrence.
        /// </summary>
        Task BatchUpdatePossibilityOfOccurrences(IEnumerable<UpdatePossibilityOfOccurrence> possibilityOfOccurrences);
        Task<bool> PossibilityOfOccurrenceHasRelatedItems(Guid id);
        /// <summary>
        /// Takes the Guid of a single entry and answers with a bool.
        /// </summary>
        Task<bool> HasMinimumRemainingPossibilityOfOccurrences(Guid id);
        /// <summary>
        /// These six overloads follow the same pattern as the risk-level ones: a stored, update or
        /// new model, each singly or as a sequence.
        /// </summary>
        Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(PossibilityOfOccurrence possibilityOfOccurrence);
        Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(UpdatePossibilityOfOccurrence possibilityOfOccurrence);
        Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(IEnumerable<UpdatePossibilityOfOccurrence> possibilityOfOccurrences);
        Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(NewPossibilityOfOccurrence possibilityOfOccurrence);
        Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(IEnumerable<NewPossibilityOfOccurrence> possibilityOfOccurrences);
        Task<bool> PossibilityOfOccurrenceTypeIsNotInUse(IEnumerable<PossibilityOfOccurrence> possibilityOfOccurrences);

        // SignificanceOfEffects
        Task<IEnumerable<SignificanceOfEffect>> GetAllSignificanceOfEffects();
        /// <summary>
        /// The significance-of-effect members match the possibility-of-occurrence members one for
        /// one, including the minimum-remaining check and the six type-in-use overloads.
        /// </summary>
        Task<SignificanceOfEffect> CreateSignificanceOfEffect(NewSignificanceOfEffect newSignificanceOfEffect);
        Task DeleteSignificanceOfEffect(Guid id, bool softDelete = true);
        Task<SignificanceOfEffect> GetSignificanceOfEffect(Guid id);
        Task<SignificanceOfEffect> GetSignificanceOfEffect(string name);
        Task UpdateSignificanceOfEffect(UpdateSignificanceOfEffect significanceOfEffect);
        Task BatchUpdateSignificanceOfEffects(IEnumerable<UpdateSignificanceOfEffect> significanceOfEffects);
        Task<bool> SignificanceOfEffectHasRelatedItems(Guid id);
        Task<bool> HasMinimumRemainingSignificanceOfEffects(Guid id);
        Task<bool> SignificanceOfEffectTypeIsNotInUse(SignificanceOfEffect significanceOfEffect);
        Task<bool> SignificanceOfEffectTypeIsNotInUse(UpdateSignificanceOfEffect significanceOfEffect);
        Task<bool> SignificanceOfEffectTypeIsNotInUse(IEnumerable<UpdateSignificanceOfEffect> significanceOfEffects);
        Task<bool> SignificanceOfEffectTypeIsNotInUse(NewSignificanceOfEffect significanceOfEffect);
        Task<bool> SignificanceOfEffectTypeIsNotInUse(IEnumerable<NewSignificanceOfEffect> significanceOfEffects);
        Task<bool> SignificanceOfEffectTypeIsNotInUse(IEnumerable<SignificanceOfEffect> significanceOfEffects);

        /// <summary>
        /// Builds the text of an item update notification from the change statements that apply.
        /// </summary>
        StringBuilder CreateUpdateChangeSummaryBuilder(string displayName, IEnumerable<string> changeStatements, bool listChanges, bool ownersChanged);
    }
}
