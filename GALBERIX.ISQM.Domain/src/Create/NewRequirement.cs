/*
 * Input to create a requirement. It matches NewObjective field for field, except that it links
 * related responses instead of related risks and findings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewRequirement
    {
        [Required]
        public Guid ComponentID { get; set; }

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
        public IEnumerable<NewOwner> Owners { get; set; }

        [Required]
        public IEnumerable<NewStandardReference> Standards { get; set; }

        [Required]
        public IEnumerable<NewCitation> Citations { get; set; }

        /// <summary>
        /// Optional, unlike the required owners, standards and citations lists, so it may be null.
        /// </summary>
        public IEnumerable<NewRelatedItem> RelatedResponses { get; set; }
    }
}
