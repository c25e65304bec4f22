/*
 * Carries the editable fields of a requirement within a component and evaluation period, validated
 * by data annotations. Name may hold at most 200 characters and Identifier at most 50. Owners,
 * standards and citations must be non-null collections, though an empty one passes. Related
 * responses are optional.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using GALBERIX.ISQM.Domain.Create;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateRequirement : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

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

        [Required]
        public IEnumerable<UpdateOwner> Owners { get; set; }

        public string Description { get; set; }

        [Required]
        public IEnumerable<UpdateStandardReference> Standards { get; set; }

        /// <summary>
        /// NewCitation comes from the Create namespace, so creating and updating a requirement
        /// share one citation shape.
        /// </summary>
        [Required]
        public IEnumerable<NewCitation> Citations { get; set; }

        public IEnumerable<UpdateRelatedItem> RelatedResponses { get; set; }
    }
}
