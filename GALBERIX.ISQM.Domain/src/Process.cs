/*
 * Defines a business process in an evaluation period, optionally under a component, with a name of
 * at most 200 characters, an identifier of at most 50, description, narrative text, owners, and
 * links to risks, its component and other items.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Business process
    /// </summary>
    public class Process : BaseMetadata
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

        public string Narrative { get; set; }

        [Required]
        public IEnumerable<Owner> Owners { get; set; }

        public IEnumerable<RelatedItem> RelatedRisks { get; set; }

        /// <summary>
        /// A single link held alongside the nullable ComponentID; nothing here keeps the two in
        /// step.
        /// </summary>
        public RelatedItem RelatedComponent { get; set; }

        public IEnumerable<RelatedItem> RelatedItems { get; set; }
    }
}
