using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Read;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public interface IBaseRepository
    {
        /// <summary>
        /// get whether a node has related items
        /// </summary>
        /// <param name="id"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public Task<bool> HasRelatedItems(Guid id, ItemTypeEnum itemType);

        /// <summary>
        /// get the chain of parents above an item (the object's ID), the top-most parent first
        /// </summary>
        public Task<IEnumerable<RelatedItem>> GetParentTreeAsync(object item);

        /// <summary>
        /// get the risks, requirements or findings linked to an item by the given relationship type, in either direction
        /// </summary>
        public Task<IEnumerable<RelatedItem>> GetRelatedRisksForID(Guid id, ItemRelationshipTypeEnum relationshipType);
        public Task<IEnumerable<RelatedItem>> GetRelatedRequirementsForID(Guid id, ItemRelationshipTypeEnum relationshipType);
        public Task<IEnumerable<RelatedItem>> GetRelatedFindingsForID(Guid id, ItemRelationshipTypeEnum relationshipType);
    }
}
