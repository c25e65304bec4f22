using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    /// <summary>
    /// Description an ItemRelationship may point to through its RelationshipDescription id.
    /// </summary>
    public class RelationshipDescription
    {
        public Guid ID { get; set; }
        public string Description { get; set; }
    }
}
