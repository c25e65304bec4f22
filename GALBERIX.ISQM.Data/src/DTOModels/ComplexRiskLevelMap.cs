/*
 * Maps a pairing of possibility-of-occurrence and significance-of-effect identifiers to a risk
 * level, with audit stamps and a soft-delete flag.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class ComplexRiskLevelMap
    {
        public Guid Id { get; set; }
        public Guid PossibilityOfOccurrenceId { get; set; }
        public Guid SignificanceOfEffectId { get; set; }
        /// <summary>
        /// Nullable, so a pairing can exist with no level assigned.
        /// </summary>
        public Guid? RiskLevelId { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
