/*
 * Input to create an objective under a component in an evaluation period. It carries name,
 * identifier, description, owners, standards and citations. It can also link existing risks and
 * findings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewObjective
    {
        [Required]
        public Guid ComponentID { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }

        /// <summary>
        /// Required rejects null, empty or whitespace-only text, and MaxLength caps the name at 200
        /// characters.
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [Required]
        [MaxLength(50)]
        public string Identifier { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Required only rejects a null list, so an empty list of owners passes validation.
        /// </summary>
        [Required]
        public IEnumerable<NewOwner> Owners { get; set; }

        [Required]
        public IEnumerable<NewStandardReference> Standards { get; set; }

        [Required]
        public IEnumerable<NewCitation> Citations { get; set; }

        /// <summary>
        /// The two related lists carry no Required, so either may be null.
        /// </summary>
        public IEnumerable<NewRelatedItem> RelatedRisks { get; set; }

        public IEnumerable<NewRelatedItem> RelatedFindings { get; set; }
    }
}
