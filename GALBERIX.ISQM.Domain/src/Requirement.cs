/*
 * Defines a requirement in an evaluation period, optionally under a component, with name,
 * identifier, owners, standards and citations, links to responses and its component, export
 * relationships, and id lists of related components and of standards in requirement and component
 * scope.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class Requirement : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        public Guid? ComponentID { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [Required]
        [MaxLength(50)]
        public string Identifier { get; set; }

        public string Description { get; set; }

        [Required]
        public IEnumerable<Owner> Owners { get; set; }

        [Required]
        public IEnumerable<Standard> Standards { get; set; }

        [Required]
        public IEnumerable<Citation> Citations { get; set; }

        public IEnumerable<RelatedItem> RelatedResponses { get; set; }

        public RelatedItem RelatedComponent { get; set; }

        /// <summary>
        /// Uses ExportItemRelationship from the Export namespace rather than RelatedItem.
        /// </summary>
        public IEnumerable<Export.ExportItemRelationship> Relationships { get; set; }

        /// <summary>
        /// These are plain id lists, with no names or relationship data.
        /// </summary>
        public IEnumerable<Guid> RelatedComponentIDs { get; set; }

        public IEnumerable<Guid> RelatedStandardIDsInRequirementScope { get; set; }

        public IEnumerable<Guid> RelatedStandardIDsInComponentScope { get; set; }
    }
}
