/*
 * Input to create a risk under a process in an evaluation period. It carries optional inherent and
 * residual risk levels, occurrence and effect ratings, a rationale, and identification and
 * optional deactivation data. It also holds owners and links to objectives, responses and
 * findings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewRisk
    {
        [Required]
        public Guid ProcessID { get; set; }

        public Guid? RiskLevelID { get; set; }

        public Guid? ResidualRiskLevelID { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [Required]
        [MaxLength(50)]
        public string Identifier { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Each rating is carried twice, as an int and as an optional option ID; nothing here keeps
        /// the pair consistent.
        /// </summary>
        public int PossibilityOfOccurrence { get; set; }

        public Guid? PossibilityOfOccurrenceID { get; set; }

        public int SignificanceOfEffect { get; set; }

        public Guid? SignificanceOfEffectID { get; set; }

        [Required]
        public string AssessmentRationale { get; set; }

        [Required]
        public DateTime IdentificationDate { get; set; }

        [Required]
        public string IdentificationReason { get; set; }

        public DateTime? DeactivationDate { get; set; }
        public string DeactivationReason { get; set; }

        /// <summary>
        /// Among these create inputs it is the only owner collection typed as a virtual ICollection
        /// rather than IEnumerable, so callers can add to it.
        /// </summary>
        [Required]
        public virtual ICollection<NewOwner> Owners { get; set; }

        public IEnumerable<NewRelatedItem> RelatedObjectives { get; set; }

        public IEnumerable<NewRelatedItem> RelatedResponses { get; set; }

        public IEnumerable<NewRelatedItem> RelatedFindings { get; set; }
    }
}
