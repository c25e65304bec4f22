using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.AdminContentSearch;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface IFindingRepository
    {
        /// <summary>
        /// Declares data access for findings, covering single and batch create, delete and restore,
        /// reads scoped to a period or a component, owner lists, admin-content search rows and the
        /// next free identifier for a period.
        /// </summary>
        Task<Finding> CreateFinding(NewFinding newFinding);
        Task DeleteFinding(Guid id, bool softDelete = true);
        Task RestoreFinding(Guid id);
        Task<Finding> GetFinding(Guid id);
        /// <summary>
        /// isTrimmed defaults to false.
        /// </summary>
        Task<IEnumerable<Finding>> GetAllFindings(Guid evaluationPeriodID, bool isTrimmed = false);
        Task<List<Owner>> GetAllFindingOwners(Guid evaluationPeriodID);
        Task<List<Owner>> GetAllFindingOwnersAndReviewers(Guid evaluationPeriodID);
		Task<IEnumerable<Finding>> GetAllComponentFindings(Guid ComponentID);

		Task UpdateFinding(UpdateFinding updateFinding);

        Task<IEnumerable<ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString);
        /// <summary>
        /// Both owner filters are nullable Guids, so a caller may leave either one unset.
        /// </summary>
        Task<IEnumerable<RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID);
        Task<IEnumerable<RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID);
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);

        Task<bool> HasRelatedItems(Guid id);

        /// <summary>
        /// Takes rollover cross-references alongside the new findings and returns the created
        /// findings as a sequence.
        /// </summary>
        Task<IEnumerable<Finding>> BatchCreateFindings(IEnumerable<NewFinding> newFindings, IEnumerable<RolloverItemXref> rolloverItemsXref);
	}
}
