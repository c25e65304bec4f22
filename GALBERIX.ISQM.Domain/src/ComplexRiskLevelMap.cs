/*
 * Maps one pairing of a possibility of occurrence and a significance of effect to a risk level.
 * Each side keeps its id, label and enum type, and only the two input ids are marked Required.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class ComplexRiskLevelMap : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Guid PossibilityOfOccurrenceId { get; set; }
        public string PossibilityOfOccurrenceLabel { get; set; }
        public PossibilityOfOccurrenceTypeEnum PossibilityOfOccurrenceType { get; set; }

        [Required]
        public Guid SignificanceOfEffectId { get; set; }
        public string SignificanceOfEffectLabel { get; set; }
        public SignificanceOfEffectTypeEnum SignificanceOfEffectType { get; set; }

        /// <summary>
        /// All three risk level fields are nullable, so a pairing can exist with no level assigned.
        /// </summary>
        public Guid? RiskLevelId { get; set; }
        public string RiskLevelLabel { get; set; }
        public RiskLevelTypeEnum? RiskLevelType { get; set; }
    }
}
