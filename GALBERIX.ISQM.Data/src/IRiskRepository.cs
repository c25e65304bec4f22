/*
 * Declares the asynchronous contract for risk data, covering single and batch creation, reads by
 * ID or by evaluation period, owner listing, updates, deletion with restore, and admin-content
 * queries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.AdminContentSearch;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// an instance of this object will be used to abstract all Risk data access
    /// </summary>
    public interface IRiskRepository
    {
        Task<Risk> CreateRisk(NewRisk newRisk);

        Task<IEnumerable<Risk>> BatchCreateRisks(IEnumerable<NewRisk> newRisks);

        Task DeleteRisk(Guid id, bool softDelete = true);

        Task RestoreRisk(Guid id);

        Task<Risk> GetRisk(Guid id);

        /// <summary>
        /// Callers that omit isTrimmed pass false, and the result comes back as an IEnumerable,
        /// whereas the owner query returns a List.
        /// </summary>
        Task<IEnumerable<Risk>> GetAllRisks(Guid evaluationPeriodID, bool isTrimmed = false);

        Task<List<Owner>> GetAllRiskOwners(Guid evaluationPeriodID);

        Task UpdateRisk(UpdateRisk Risk);
        Task<IEnumerable<ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString);
        Task<IEnumerable<RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID);
        Task<IEnumerable<RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID);
        /// <summary>
        /// Takes an evaluation period ID, so the next identifier is requested per period rather
        /// than across all periods.
        /// </summary>
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);
        Task<bool> HasRelatedItems(Guid id);
    }
}
