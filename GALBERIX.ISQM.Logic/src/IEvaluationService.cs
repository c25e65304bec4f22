/*
 * Defines evaluations within an evaluation period: create, read, update, list by period, delete
 * and restore. Delete takes a softDelete flag that defaults to true for any caller typed as this
 * interface.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Evaluation Service
    /// </summary>
    public interface IEvaluationService
    {
        Task<Evaluation> CreateEvaluation(NewEvaluation newEvaluation);
        Task<Evaluation> GetEvaluation(Guid id);
        Task UpdateEvaluation(UpdateEvaluation updateEvaluation);
        Task<IEnumerable<Evaluation>> GetAllEvaluations(Guid evaluationPeriodID);
        Task DeleteEvaluation(Guid id, bool softDelete = true);
        Task RestoreEvaluation(Guid id);
    }
}
