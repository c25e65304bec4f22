#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    /// <summary>
    /// Lookup of the ItemRelationship.RelationshipType values ('Parent', 'Related') with their descriptions.
    /// </summary>
    public class RelationshipType
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
}
