/*
 * Declares the asynchronous contract through which callers create, read, update, delete and
 * restore requirements, with most reads scoped by an evaluation period ID and separate queries
 * feeding admin-content search and related-item lookups.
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
    /// an instance of this object will be used to abstract all Requirement data access
    /// </summary>
    public interface IRequirementRepository
    {
        Task<Requirement> CreateRequirement(NewRequirement newRequirement);

        Task<IEnumerable<Requirement>> BatchCreateRequirements(IEnumerable<NewRequirement> newRequirements);

        /// <summary>
        /// softDelete defaults to true, and C# takes optional defaults from the declaration the
        /// caller sees, so calls through this interface that omit the flag pass true whatever
        /// default an implementation declares.
        /// </summary>
        Task DeleteRequirement(Guid id, bool softDelete = true);

        Task RestoreRequirement(Guid id);

        Task<Requirement> GetRequirement(Guid id);

        Task<IEnumerable<Requirement>> GetAllRequirements(Guid evaluationPeriodID, bool isTrimmed = false);

        Task<List<Owner>> GetAllRequirementOwners(Guid evaluationPeriodID);

        Task UpdateRequirement(UpdateRequirement requirement);
        Task<IEnumerable<ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString);
        /// <summary>
        /// Both owner IDs are nullable, so callers may pass null for either filter, while the item
        /// ID is always required.
        /// </summary>
        Task<IEnumerable<RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID);
        Task<IEnumerable<RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID);
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);
        Task<bool> HasRelatedItems(Guid id);

        /// <summary>
        /// retrieve all requirements by components
        /// </summary>
        Task<IEnumerable<Requirement>> GetAllRequirementsByComponents(Domain.Request.GetAllRequirementsByComponents getAllRequirementsByComponents);

    }
}
