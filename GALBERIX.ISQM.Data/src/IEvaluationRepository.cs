/*
 * Declares create, read, update, delete and restore for evaluations. Listing is scoped to one
 * evaluation period, and the date-availability check takes both the evaluation's id and its
 * period's id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;

namespace GALBERIX.ISQM.Data
{
    public interface IEvaluationRepository
    {
        Task<Evaluation> CreateEvaluation(NewEvaluation newEvaluation);
        Task<Evaluation> GetEvaluation(Guid id);
        Task UpdateEvaluation(UpdateEvaluation updateEvaluation);
        Task<IEnumerable<Evaluation>> GetAllEvaluations(Guid evaluationPeriodID);
        Task DeleteEvaluation(Guid id, bool softDelete = true);
        Task RestoreEvaluation(Guid id);
        Task<bool> IsEvaluationDateAvailable(DateTime date, Guid evaluationId, Guid evaluationPeriodId);
    }
}
