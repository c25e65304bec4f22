/*
 * Reads the hierarchy of one evaluation period as a ReadHierarchy.
 */
using GALBERIX.ISQM.Domain.Read;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface IHierarchyRepository
    {
        Task<ReadHierarchy> GetHierarchy(Guid evaluationPeriodID);
    }
}
