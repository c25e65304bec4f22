/*
 * Input holding a required possibility-of-occurrence ID and a required significance-of-effect ID,
 * with an optional risk level ID and whatever members BaseMetadata adds.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewComplexRiskLevelMap : BaseMetadata
    {
        [Required]
        public Guid PossibilityOfOccurrenceId { get; set; }

        [Required]
        public Guid SignificanceOfEffectId { get; set; }

        /// <summary>
        /// Nullable, so an entry can be submitted with no risk level set.
        /// </summary>
        public Guid? RiskLevelId { get; set; }
    }
}
