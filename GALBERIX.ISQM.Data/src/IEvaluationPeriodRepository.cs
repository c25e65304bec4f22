/*
 * Declares data access for evaluation periods: create, read as a list or a page, update, freeze
 * and unfreeze, roll content from one period to another, delete and restore. It also exports a
 * whole period or only the items that lack a link to another item type. Every member returns a
 * Task except the date-range check, which returns a bool directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Domain.Read;

namespace GALBERIX.ISQM.Data
{
    public interface IEvaluationPeriodRepository
    {
        Task<EvaluationPeriod> CreateEvaluationPeriod(NewEvaluationPeriod newEvaluationPeriod);
        /// <summary>
        /// Both flags default to true, so a call with no arguments asks for a descending list that
        /// includes frozen periods.
        /// </summary>
        Task<IEnumerable<EvaluationPeriodListItem>> GetAllEvaluationPeriodList(bool isDescending = true, bool includeFrozen = true);
        /// <summary>
        /// Defaults are page 0, page size 20, no search text, order by Description and descending.
        /// </summary>
        Task<ReadAllEvaluationPeriods> GetAllEvaluationPeriods(int page = 0, int pageSize = 20, string searchParameters = null, EvaluationPeriodOrderBy evaluationPeriodOrderBy = EvaluationPeriodOrderBy.Description, bool isDescending = true);
        Task<EvaluationPeriod> GetEvaluationPeriod(Guid id);
        Task UpdateEvaluationPeriod(EvaluationPeriod evaluationPeriod);
        Task FreezeEvaluationPeriod(Guid id);
        Task UnFreezeEvaluationPeriod(Guid id);
        /// <summary>
        /// Has no result value, so any outcome a caller can observe comes through the task.
        /// </summary>
        Task ValidateIsNotFrozen(Guid id);
        /// <summary>
        /// fromId names the source period and toId the target, in that order.
        /// </summary>
        Task RollEvaluationPeriodForward(Guid fromId, Guid toId);
        Task DeleteEvaluationPeriod(Guid id, bool softDelete = true);
        Task RestoreEvaluationPeriod(Guid id);
        /// <summary>
        /// id is optional and defaults to null.
        /// </summary>
        bool IsEvaluationPeriodDateRangeAvailable(DateTime startDate, DateTime endDate, Guid? id = null);
        Task<Guid> GetCurrentEvaluationPeriodId();

        Task<bool> HasRelatedItems(Guid id);

        /// <summary>
        /// itemsToExport selects which item types go into the export.
        /// </summary>
        Task<ExportEvaluationPeriod> ExportEvaluationPeriod(Guid evaluationPeriodID, IEnumerable<ItemTypeEnum> itemsToExport);
        Task<ExportEvaluationPeriod> ExportObjectivesWithoutRisks(Guid evaluationPeriodID);
        Task<ExportEvaluationPeriod> ExportRequirementsWithoutResponses(Guid evaluationPeriodID);
        Task<ExportEvaluationPeriod> ExportRisksWithoutResponses(Guid evaluationPeriodID);
        Task<ExportEvaluationPeriod> ExportResponsesWithoutRisks(Guid evaluationPeriodID);
        Task<ExportEvaluationPeriod> ExportResponsesWithoutTests(Guid evaluationPeriodID);
    }
}
