/*
 * Declares finding operations: create, read one, list by evaluation period or by component,
 * update, delete softly or fully, and restore. It also gets the next available identifier in a
 * period and the lookup lists of status, nature, evaluation and deficiency types.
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
    /// Interface for Finding Service
    /// </summary>
    public interface IFindingService
    {
        Task<Finding> CreateFinding(NewFinding newFinding);
        Task DeleteFinding(Guid id, bool softDelete = true);
        Task RestoreFinding(Guid id);
        Task<Finding> GetFinding(Guid id);
        Task<IEnumerable<Finding>> GetAllFindings(Guid evaluationPeriodID);
        Task<IEnumerable<Finding>> GetAllComponentFindings(Guid componentID);
        Task UpdateFinding(UpdateFinding updateFinding);
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);
        Task<IEnumerable<FindingStatus>> GetStatusTypes();
        Task<IEnumerable<FindingNature>> GetNatureTypes();
        Task<IEnumerable<FindingEvaluation>> GetEvaluationTypes();
        Task<IEnumerable<FindingDeficiencyType>> GetDeficiencyTypes();
        /// <summary>
        /// Owners and reviewers come back together as Owner records for one evaluation period.
        /// </summary>
        Task<IEnumerable<Owner>> GetAllFindingOwnersAndReviewers(Guid evaluationPeriodID);
    }
}
