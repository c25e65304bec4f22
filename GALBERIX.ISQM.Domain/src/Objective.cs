/*
 * Defines a quality objective in an evaluation period, optionally under a component, with a name
 * of at most 200 characters, an identifier of at most 50, owners, the standards and citations it
 * refers to, and links to risks, findings, its component and parents.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Quality objective
    /// </summary>
    public class Objective : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }
        public Guid? LockedBy { get; set; }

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

        /// <summary>
        /// Required only rejects null, so empty Standards or Citations lists still pass.
        /// </summary>
        [Required]
        public IEnumerable<Standard> Standards { get; set; }

        [Required]
        public IEnumerable<Citation> Citations { get; set; }

        public IEnumerable<RelatedItem> RelatedRisks { get; set; }

        public IEnumerable<RelatedItem> RelatedFindings { get; set; }

        /// <summary>
        /// A single link, unlike the lists around it, alongside the nullable ComponentID.
        /// </summary>
        public RelatedItem RelatedComponent { get; set; }

        public IEnumerable<RelatedItem> Parents { get; set; }
    }
}
