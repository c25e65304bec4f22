/*
 * Declares a single async call that builds the status view for one evaluation period.
 */
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain.StatusView;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface IStatusViewService
    {
        Task<StatusViewResponse> GetStatusView(Guid evaluationPeriodID);
    }
}
