/*
 * Maps one pair of possibility-of-occurrence and significance-of-effect IDs to a risk level ID, as
 * an update payload with metadata.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateComplexRiskLevelMap : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Guid PossibilityOfOccurrenceId { get; set; }

        [Required]
        public Guid SignificanceOfEffectId { get; set; }

        [Required]
        public Guid RiskLevelId { get; set; }
    }
}
