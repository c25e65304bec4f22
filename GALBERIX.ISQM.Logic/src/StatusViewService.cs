/*
 * Passes a status-view request for one evaluation period straight to IStatusViewRepository and
 * returns its result unchanged, adding no checks of its own.
 */
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain.StatusView;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public class StatusViewService : IStatusViewService
    {
        private readonly IStatusViewRepository _repository;

        public StatusViewService(IStatusViewRepository repository)
        {
            _repository = repository;
        }

        public async Task<StatusViewResponse> GetStatusView(Guid evaluationPeriodID)
        {
            return await _repository.GetStatusView(evaluationPeriodID);
        }
    }
}
