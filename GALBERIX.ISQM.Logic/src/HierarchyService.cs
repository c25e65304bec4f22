using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain.Read;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Reads the organisational hierarchy from the repository for one evaluation period.
    /// </summary>
    public class HierarchyService : IHierarchyService
    {
        private readonly IHierarchyRepository _repository;
        private readonly IEvaluationPeriodService _evaluationPeriodService;

        public HierarchyService(IHierarchyRepository repository, IEvaluationPeriodService evaluationPeriodService)
        {
            _repository = repository;
            _evaluationPeriodService = evaluationPeriodService;
        }

        public async Task<ReadHierarchy> GetHierarchy(Guid evaluationPeriodID)
        {
            return await _repository.GetHierarchy(evaluationPeriodID);
        }

        /// <summary>
        /// Resolves the current evaluation period first, then reads the hierarchy for it, so the
        /// result always matches the same period ID that GetHierarchy(Guid) would be given.
        /// </summary>
        public async Task<ReadHierarchy> GetHierarchy()
        {
            Guid evaluationPeriodID = await _evaluationPeriodService.GetCurrentEvaluationPeriodId();
            return await _repository.GetHierarchy(evaluationPeriodID);
        }
    }
}
