/*
 * Defines hierarchy reads, either for a given evaluation period or through a parameterless
 * overload.
 */
using GALBERIX.ISQM.Domain.Read;
using System;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Hierarchy Service
    /// </summary>
    public interface IHierarchyService
    {
        Task<ReadHierarchy> GetHierarchy(Guid evaluationPeriodID);
        Task<ReadHierarchy> GetHierarchy();
    }
}
