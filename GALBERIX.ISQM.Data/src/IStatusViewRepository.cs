using System;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain.StatusView;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// an instance of this object will be used to abstract status data access
    /// </summary>
    public interface IStatusViewRepository
    {
        /// <summary>
        /// One overview covers a single evaluation period.
        /// </summary>
        Task<StatusViewResponse> GetStatusView(Guid evaluationPeriodID);
    }
}
