using Dapper;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Domain;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// Reads shared by the item repositories: dependants, parents and related items of any item,
    /// through ItemRelationship and the ReadItems / ReadItemRelationship views (which leave out
    /// soft deleted items).
    /// </summary>
    public class BaseRepository : IBaseRepository
    {
        #region DI CTOR
        private readonly IConnectionStringService _connectionStringService;

        public BaseRepository(IConnectionStringService connectionStringService)
        {
            _connectionStringService = connectionStringService;
        }
        #endregion

        #region Private Methods
        private async Task<IEnumerable<RelatedItem>> GetRelatedItemsForID(Guid id, ItemRelationshipTypeEnum relationshipType, ItemTypeEnum itemType)
        {
            await using (var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString()))
            {
                var parameters = new
                {
                    id = id,
                    relationshipType = relationshipType.EnumToString(),
                    itemType = itemType.EnumToString()
                };

                // The link may point either way, so the item on the other end of it is returned.
                var output = await connection.QueryAsync<RelatedItem>
                (@"
                select ir.ID as ItemRelationshipID, i.ID as ItemID, i.Name, i.Identifier, i.ItemType, i.ItemType as ItemTypeID, ir.RelationshipType
                from ItemRelationship ir
                    join ReadItems i on (i.ID = ir.TargetID and ir.SourceID = @id) or (i.ID = ir.SourceID and ir.TargetID = @id)
                where ir.RelationshipType = @relationshipType
                    and i.ItemType = @itemType
                order by i.Name asc
             ", parameters, commandType: CommandType.Text);

                return output.ToList();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// True when any item that is not deleted hangs below the given item: a child through a
        /// Parent relationship, or an item that is Related to it.
        /// </summary>
        public async Task<bool> HasRelatedItems(Guid id, ItemTypeEnum itemType)
        {
            string parentType = itemType.EnumToString();

            await using (var context = new ApplicationContext(_connectionStringService))
            {
                return await context.ReadItemRelationships.AnyAsync(r => r.ParentId == id && r.ParentType == parentType);
            }
        }

        /// <summary>
        /// Follows Parent relationships upward from the item's ID; the returned list starts with the
        /// top-most parent.
        /// </summary>
        public async Task<IEnumerable<RelatedItem>> GetParentTreeAsync(object item)
        {
            var parents = new List<RelatedItem>();
            Guid currentID = item.GetPropertyValueByName<Guid>("ID");

            await using (var connection = new SqlConnection(_connectionStringService.GetApplicationConnectionString()))
            {
                while (true)
                {
                    var parent = await connection.QueryFirstOrDefaultAsync<RelatedItem>
                    (@"
                    select ir.ID as ItemRelationshipID, i.ID as ItemID, i.Name, i.Identifier, i.ItemType, i.ItemType as ItemTypeID, ir.RelationshipType
                    from ItemRelationship ir
                        join ReadItems i on i.ID = ir.SourceID
                    where ir.TargetID = @id
                        and ir.RelationshipType = @relationshipType
                 ", new { id = currentID, relationshipType = ItemRelationshipTypeEnum.Parent.EnumToString() }, commandType: CommandType.Text);

                    // Stop at the top, and on a loop in the relationships.
                    if (parent.IsNull() || parents.Any(x => x.ItemID == parent.ItemID)) return parents;

                    parents.Insert(0, parent);
                    currentID = parent.ItemID;
                }
            }
        }

        public async Task<IEnumerable<RelatedItem>> GetRelatedRisksForID(Guid id, ItemRelationshipTypeEnum relationshipType)
        {
            return await GetRelatedItemsForID(id, relationshipType, ItemTypeEnum.Risk);
        }

        public async Task<IEnumerable<RelatedItem>> GetRelatedRequirementsForID(Guid id, ItemRelationshipTypeEnum relationshipType)
        {
            return await GetRelatedItemsForID(id, relationshipType, ItemTypeEnum.Requirement);
        }

        public async Task<IEnumerable<RelatedItem>> GetRelatedFindingsForID(Guid id, ItemRelationshipTypeEnum relationshipType)
        {
            return await GetRelatedItemsForID(id, relationshipType, ItemTypeEnum.Finding);
        }
        #endregion
    }
}
