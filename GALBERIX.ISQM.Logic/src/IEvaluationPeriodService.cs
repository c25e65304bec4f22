/*
 * Declares the evaluation period life cycle: creating, listing, paging, reading and updating
 * periods, freezing and unfreezing them, deleting and restoring them, and rolling one period
 * forward into another by from and to IDs. It also resolves the current period's ID and checks
 * that a period is not frozen.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Read;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Evaluation Period Service
    /// </summary>
    public interface IEvaluationPeriodService
    {
        Task<EvaluationPeriod> CreateEvaluationPeriod(NewEvaluationPeriod newEvaluationPeriod);
        /// <summary>
        /// Both flags default to true, so a plain call sorts descending and includes frozen
        /// periods.
        /// </summary>
        Task<IEnumerable<EvaluationPeriodListItem>> GetAllEvaluationPeriodList(bool isDescending = true, bool includeFrozen = true);
        /// <summary>
        /// The defaults ask for page 0 with 20 items per page, no search string, and EndDate order
        /// descending.
        /// </summary>
        Task<ReadAllEvaluationPeriods> GetAllEvaluationPeriods(int page = 0, int pageSize = 20, string searchParameters = null, EvaluationPeriodOrderBy orderBy = EvaluationPeriodOrderBy.EndDate, bool isDescending = true);
        Task<EvaluationPeriod> GetEvaluationPeriod(Guid id);
        Task UpdateEvaluationPeriod(EvaluationPeriod evaluationPeriod);
        Task FreezeEvaluationPeriod(Guid id);
        Task DeleteEvaluationPeriod(Guid id, bool softDelete = true);
        Task RestoreEvaluationPeriod(Guid id);
        Task RollEvaluationPeriodForward(Guid fromId, Guid toId);
        Task<Guid> GetCurrentEvaluationPeriodId();
        Task ValidateIsNotFrozen(Guid id);
        Task UnFreezeEvaluationPeriod(Guid id);
    }
}
