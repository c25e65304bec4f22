/*
 * Carries the editable fields of a process within a component and evaluation period, validated by
 * data annotations. Name is capped at 200 characters and Identifier at 50. Owners must be non-null
 * but may be empty, while description, narrative, related risks and related items are optional and
 * may be left null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateProcess : BaseMetadata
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

        public string Narrative { get; set; }

        public IEnumerable<UpdateRelatedItem> RelatedRisks { get; set; }

        public IEnumerable<UpdateRelatedItem> RelatedItems { get; set; }
    }
}
