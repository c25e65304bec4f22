/*
 * Defines admin content search within an evaluation period: the available item types, list items
 * matched by a search string, related items around an item or owner, and all items or owners by
 * type. Results of the "all" calls are typed only as object.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.AdminContentSearch;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    /// <summary>
    /// Interface for Admin Content Search Service
    /// </summary>
    public interface IAdminContentSearchService
    {
        Task<IEnumerable<ItemType>> GetAvailableSearchItemTypes();
        Task<IEnumerable<ListItem>> GetListItems(Guid evaluationPeriodID, ItemTypeEnum itemType, string searchString);
        Task<RelatedItemResult> GetRelatedItems(Guid evaluationPeriodID, ItemTypeEnum itemType, Guid? itemID, Guid? primaryOwnerID, Guid? ownerID);
        Task<IEnumerable<object>> GetAllItemsByType(Guid evaluationPeriodID, ItemTypeEnum itemType);
        Task<IEnumerable<object>> GetAllOwnersByItemType(Guid evaluationPeriodID, ItemTypeEnum itemType);
        Task<IEnumerable<object>> GetAllOwnersForAllItemTypes(Guid evaluationPeriodID);
    }
}
