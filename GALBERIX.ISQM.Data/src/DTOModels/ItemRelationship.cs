using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    /// <summary>
    /// Generic link between two items; the type strings say which tables the ids point into.
    /// </summary>
    public class ItemRelationship
    {
        public Guid Id { get; set; }
        public Guid SourceId { get; set; }
        public string SourceType { get; set; }
        public Guid TargetId { get; set; }
        public string TargetType { get; set; }
        public string RelationshipType { get; set; }
        /// <summary>
        /// Ordinal is a nullable byte, so it allows at most 256 positions.
        /// </summary>
        public byte? Ordinal { get; set; }
        /// <summary>
        /// Name and Number are not stored (ApplicationContext ignores them); they stay null when read.
        /// </summary>
        public string Name { get; set; }
        public int? Number { get; set; }
        public Guid? RelationshipDescription { get; set; }
    }
}
