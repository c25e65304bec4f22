using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.AdminContentSearch;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Creating and deleting: BatchCreateComponents does not set the component id or the full
    /// component id for auxiliary components added from import files, so the caller must set them
    /// afterwards. DeleteComponent soft deletes by default; pass false to remove the row for good,
    /// after which RestoreComponent has nothing to restore. HasRelatedItems reports whether child
    /// objects such as auxiliary components, risks or objectives exist. Updating and reading:
    /// UpdateComponent deletes all existing owners when no primary owner is given, so a caller that
    /// means to keep the owners must always send the primary owner. GetAllComponents,
    /// GetAllComponentOwners, the admin content lists and GetNextAvailableComponentNumber all take
    /// an evaluation period id, so their results cover one period only. GetAllComponents returns
    /// untrimmed results unless isTrimmed is true.
    /// </summary>
    public interface IComponentRepository
    {
        /// <summary>
        /// This will create a Component
        /// </summary>
        /// <param name="newComponent"></param>
        /// <returns></returns>
        public Task<Component> CreateComponent(NewComponent newComponent);

        /// <summary>
        /// Batch create of components.
        /// Note - for import files, the component ID (and the Full Component ID) will need to updated by the caller
        ///        for the new auxiliary components that get added within. 
        /// </summary>
        /// <param name="newComponents"></param>
        /// <returns></returns>
        public Task<IEnumerable<Component>> BatchCreateComponents(IEnumerable<NewComponent> newComponents);

        /// <summary>
        /// Delete a Component by id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="softDelete"></param>
        /// <returns></returns>
        public Task DeleteComponent(Guid id, bool softDelete = true);

        /// <summary>
        /// Undelete a delete-d a Component by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task RestoreComponent(Guid id);

        /// <summary>
        /// This will retrieve a component by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Task<Component> GetComponent(Guid id);

        /// <summary>
        /// This will retrieve ALL Components for an evaluation
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <param name="isTrimmed"></param>
        /// <returns></returns>
        public Task<List<Component>> GetAllComponents(Guid evaluationPeriodID, bool isTrimmed = false);

        /// <summary>
        /// This will retrieve all the components distinct owners
        /// </summary>
        /// <returns></returns>
        public Task<List<Owner>> GetAllComponentOwners(Guid evaluationPeriodID);

        /// <summary>
        /// This will update the passed in component
        /// If there is no Primary Owner supplied, then any existing owners will be deleted
        /// </summary>
        /// <param name="component"></param>
        public Task UpdateComponent(UpdateComponent component);

        /// <summary>
        /// This will retrieve a list of all the Admin Content components based on the search criteria
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <param name="searchString"></param>
        /// <returns></returns>
        Task<IEnumerable<ListItem>> GetAdminContentListItems(Guid evaluationPeriodID, string searchString);

        /// <summary>
        /// This will retrieve a list of all the Admin Content components information for the specific selected admin content component
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        Task<IEnumerable<RelatedItemRow>> GetAdminContentRelatedItems(Guid itemID, Guid? primaryOwnerID, Guid? ownerID);

        /// <summary>
        /// This will retrieve a list of all the Admin Content components information that match the specified filters
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <param name="primaryOwnerID"></param>
        /// <param name="ownerID"></param>
        /// <returns></returns>
        Task<IEnumerable<RelatedItemRow>> GetAllAdminContentItems(Guid evaluationPeriodID, Guid? primaryOwnerID, Guid? ownerID);

        /// <summary>
        /// This will retrieve the next available component number in order to create a new unique component.
        /// The new number is normally 1 greater than the largest value of the existing components 
        /// But, if there is a gap in the numbers,(say 1, 4, 5) then the 4 will be returned first (to fill the gap)
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <returns></returns>
        Task<int> GetNextAvailableComponentNumber(Guid evaluationPeriodID);

        /// <summary>
        /// This will retrieve whether the component has any child objects (Aux components, risks, objectives, etc)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> HasRelatedItems(Guid id);

    }
}
