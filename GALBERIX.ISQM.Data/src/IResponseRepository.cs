/*
 * Declares the asynchronous contract for response data, covering creation singly or in batches,
 * lookup by ID or by evaluation period, owner listing, updates, deletion with restore, and the
 * queries behind admin-content search.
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
    /// an instance of this object will be used to abstract all Response data access
    /// </summary>
    public interface IResponseRepository
    {
        Task<Response> CreateResponse(NewResponse newResponse);

        Task<IEnumerable<Response>> BatchCreateResponses(IEnumerable<NewResponse> newResponses);

        /// <summary>
        /// Omitting softDelete passes true, because optional defaults come from this declaration
        /// when the method is called through the interface.
        /// </summary>
        Task DeleteResponse(Guid id, bool softDelete = true);

        Task RestoreResponse(Guid id);

        Task<Response> GetResponse(Guid id);

        Task<IEnumerable<Response>> GetAllResponses(Guid evaluationPeriodID, bool isTrimmed = false);

        Task<List<Owner>> GetAllResponseOwners(Guid evaluationPeriodID);

        Task UpdateResponse(UpdateResponse Response);
        Task<IEnumerable<ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString);
        Task<IEnumerable<RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID);
        Task<IEnumerable<RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID);
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);
        /// <summary>
        /// Answers with a bool for one response ID, unlike GetAdminContentRelatedItems, which
        /// returns the related rows themselves.
        /// </summary>
        Task<bool> HasRelatedItems(Guid id);
    }
}
