/*
 * Coordinates evaluation writes by running checks before handing persistence to the evaluation
 * repository. Create, update, delete and restore first ask the period repository to validate that
 * the evaluation period is not frozen. Create and update then require the as-at date to be
 * available within the period. Update also blanks conclusions for any section without evaluators
 * before saving. The get methods pass straight through to the repository.
 */
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
  public class EvaluationService : IEvaluationService
  {
    private readonly IEvaluationRepository _repository;
    private readonly IEvaluationPeriodRepository _evaluationPeriodRepository;
    private readonly IStringLocalizer<EvaluationService> _localizer;


    private const string TEXT_AS_AT_DATE_UNAVAILABLE = "TEXT_AS_AT_DATE_UNAVAILABLE";

    public EvaluationService(IEvaluationRepository repository, IEvaluationPeriodRepository evaluationPeriodRepository,
      IStringLocalizer<EvaluationService> localizer)
    {
      _repository = repository;
      _evaluationPeriodRepository = evaluationPeriodRepository;
      _localizer = localizer;
    }

    /// <summary>
    /// Edits the update model in place, so the cleared fields are the values that get saved. Each
    /// section is judged on its own evaluator list: the operational section, the SoQM section and
    /// every evaluation component. A section with no evaluators loses its conclusion and exception
    /// fields. A component with no evaluators is also marked as not evaluated.
    /// </summary>
    private static void ValidateHasEvaluators(UpdateEvaluation updateEvaluation)
    {
      if(updateEvaluation.OperationalEvaluators.Count().IsZero())
      {
        updateEvaluation.OperationalExceptions = null;
        updateEvaluation.OperationalConclusion = null;
      }

      if(updateEvaluation.SoQMEvaluators.Count().IsZero())
      {
        updateEvaluation.SoqmExceptions = null;
        updateEvaluation.SoqmConclusion = null;
      }

      updateEvaluation.EvaluationComponents.ToList().ForEach(evaluationComponent =>
      {
        if(evaluationComponent.Evaluators.Count().IsZero())
        {
          evaluationComponent.QualityObjectivesConclusion = null;
          evaluationComponent.ObjectivesExceptions = null;
          evaluationComponent.ResponsesConclusion = null;
          evaluationComponent.ResponsesExceptions = null;
          evaluationComponent.RisksConclusion = null;
          evaluationComponent.RisksExceptions = null;
          evaluationComponent.TestsConclusion = null;
          evaluationComponent.TestsExceptions = null;
          evaluationComponent.DeficienciesConclusion = null;
          evaluationComponent.ComponentConclusion = null;
          evaluationComponent.ComponentEvaluated = false;
          evaluationComponent.ConclusionExceptions = null;
        }

      });

    }

    public async Task<Evaluation> CreateEvaluation(NewEvaluation newEvaluation)
    {
      await _evaluationPeriodRepository.ValidateIsNotFrozen(newEvaluation.EvaluationPeriodID);

      // Guid.Empty is passed as the evaluation ID to exclude, since a new evaluation has no record
      // of its own to skip when checking for a clash.
      if (!_repository.IsEvaluationDateAvailable(newEvaluation.AsAtDate, Guid.Empty, newEvaluation.EvaluationPeriodID).Result)
      {
        // Throw a conflict exception when the as-at date is not available
        throw new UpdateConflictException(_localizer[TEXT_AS_AT_DATE_UNAVAILABLE]);
      }

      return await _repository.CreateEvaluation(newEvaluation);
    }

    public async Task<Evaluation> GetEvaluation(Guid id)
    {
      return await _repository.GetEvaluation(id);
    }

    public async Task UpdateEvaluation(UpdateEvaluation updateEvaluation)
    {
      // The frozen check covers both the period stored on the existing evaluation and the period
      // ID supplied in the update.
      Evaluation existing = await _repository.GetEvaluation(updateEvaluation.ID);
      // When no stored evaluation is found, only the period ID supplied in the update is checked.
      if (existing != null)
      {
        await _evaluationPeriodRepository.ValidateIsNotFrozen(existing.EvaluationPeriodID);
      }
      await _evaluationPeriodRepository.ValidateIsNotFrozen(updateEvaluation.EvaluationPeriodID);

      // Passing the evaluation's own ID keeps its currently stored as-at date from counting as a
      // clash with itself.
      if (!_repository.IsEvaluationDateAvailable(updateEvaluation.AsAtDate, updateEvaluation.ID, updateEvaluation.EvaluationPeriodID).Result)
      {
        // Throw a conflict exception when the as-at date is not available
        throw new UpdateConflictException(_localizer[TEXT_AS_AT_DATE_UNAVAILABLE]);
      }
      // Runs after every check has passed and before saving, so a rejected update leaves the model
      // untouched.
      ValidateHasEvaluators(updateEvaluation);
      await _repository.UpdateEvaluation(updateEvaluation);
    }

    public async Task<IEnumerable<Evaluation>> GetAllEvaluations(Guid evaluationPeriodID)
    {
      return await _repository.GetAllEvaluations(evaluationPeriodID);
    }

    public async Task DeleteEvaluation(Guid id, bool softDelete = true)
    {
      // Validate if the EvaluationPeriod that asoociates the Evaluation is frozen
      Evaluation item = await _repository.GetEvaluation(id);
      // The period is taken from the stored evaluation, so its frozen state is checked before
      // anything is deleted.
      await _evaluationPeriodRepository.ValidateIsNotFrozen(item.EvaluationPeriodID);
      // The softDelete flag is passed on unchanged and defaults to true.
      await _repository.DeleteEvaluation(id, softDelete);
    }

    public async Task RestoreEvaluation(Guid id)
    {
      // Validate if the EvaluationPeriod that asoociates the Evaluation is frozen
      Evaluation item = await _repository.GetEvaluation(id);
      // As with delete, a frozen period blocks the restore before the repository is called.
      await _evaluationPeriodRepository.ValidateIsNotFrozen(item.EvaluationPeriodID);
      await _repository.RestoreEvaluation(id);
    }
  }

}
