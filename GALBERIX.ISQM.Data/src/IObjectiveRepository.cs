/*
 * Declares data access for objectives, covering single and batch create, delete and restore, reads
 * by period or by component, owner lists, admin-content search rows and the next free identifier
 * for a period.
 */
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.AdminContentSearch;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface IObjectiveRepository
    {
        Task<Objective> CreateObjective(NewObjective newObjective);
        /// <summary>
        /// Batch form of CreateObjective that returns the created objectives as a sequence.
        /// </summary>
        Task<IEnumerable<Objective>> BatchCreateObjectives(IEnumerable<NewObjective> newObjectives);
        Task DeleteObjective(Guid id, bool softDelete = true);
        Task RestoreObjective(Guid id);
        Task<Objective> GetObjective(Guid id);
        /// <summary>
        /// isTrimmed defaults to false.
        /// </summary>
        Task<IEnumerable<Objective>> GetAllObjectives(Guid evaluationPeriodID, bool isTrimmed = false);
        /// <summary>
        /// Takes its component filter as a GetAllObjectivesByComponents request object.
        /// </summary>
        Task<IEnumerable<Objective>> GetAllObjectivesByComponents(GetAllObjectivesByComponents getAllObjectivesByComponents);
        Task<List<Owner>> GetAllObjectiveOwners(Guid evaluationPeriodID);

        Task UpdateObjective(UpdateObjective objective);

		Task<IEnumerable<ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString);
		/// <summary>
		/// Both owner filters are nullable Guids, so either may be left unset.
		/// </summary>
		Task<IEnumerable<RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID);
		Task<IEnumerable<RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID);
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);

        Task<bool> HasRelatedItems(Guid id);
    }
}
