/*
 * Defines a quality management component in an evaluation period, with a number, a name of at most
 * 200 characters, owners, and lists of links to processes, objectives, requirements, findings,
 * other items and parent items.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Quality management component
    /// </summary>
    public class Component : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }
        public Guid? LockedBy { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }

        [Required]
        public int Number { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        /// <summary>
        /// Required only rejects a null collection; an empty Owners list still passes validation.
        /// </summary>
        [Required]
        public IEnumerable<Owner> Owners { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The link lists carry no Required attribute, so consumers should expect null as well as
        /// empty.
        /// </summary>
        public IEnumerable<RelatedItem> RelatedProcesses { get; set; }

        public IEnumerable<RelatedItem> RelatedObjectives { get; set; }

        public IEnumerable<RelatedItem> RelatedRequirements { get; set; }

        public IEnumerable<RelatedItem> RelatedFindings { get; set; }

        public IEnumerable<RelatedItem> RelatedItems { get; set; }

        public IEnumerable<ParentItem> ParentItems { get; set; }
    }
}
