namespace GALBERIX.ISQM.Domain
{
    using System;

    /// <summary>
    /// Minimal item related to some entity (e.g. risk related to an objective)
    /// </summary>
    public class RelatedItem
    {
        /// <summary>
        /// The item's ID, name and identifier, enough to show and link it.
        /// </summary>
        public Guid ItemID { get; set; }

        public string Name { get; set; }

        public string Identifier { get; set; }

        public Guid ItemRelationshipID { get; set; }

        public string ItemTypeID { get; set; }

        public string ItemType { get; set; }

        public int? Number { get; set; }

        public Guid? RelationshipDescriptionID { get; set; }

        public string RelationshipType { get; set; }

        public string RelationshipTypeDescription { get; set; }
    }
}
