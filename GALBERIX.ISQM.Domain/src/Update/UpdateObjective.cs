/*
 * Carries the editable fields of an objective and relies on data annotation attributes for
 * validation. Under those attributes, Required strings reject null, empty or whitespace-only text,
 * and Required collections reject only null, so an empty owners, standards or citations list still
 * passes. Name is capped at 200 characters and Identifier at 50.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using GALBERIX.ISQM.Domain.Create;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateObjective : BaseMetadata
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
        /// Citations reuse NewCitation from the Create namespace, which is why that namespace is
        /// imported here.
        /// </summary>
        [Required]
        public IEnumerable<NewCitation> Citations { get; set; }

        public IEnumerable<UpdateRelatedItem> RelatedRisks { get; set; }

        public IEnumerable<UpdateRelatedItem> RelatedFindings { get; set; }

        public string Version { get; set; }

        public string Category { get; set; }
    }
}
