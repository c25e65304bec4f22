/*
 * Carries the editable fields of a risk attached to a process in an evaluation period, validated
 * by data annotations. A risk level ID is given, and a residual level may be added. Name may hold
 * at most 200 characters and Identifier at most 50. Assessment rationale and identification reason
 * must be non-blank text. Deactivation date and reason, links to objectives, responses and
 * findings, and the assertion link are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateRisk : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Guid ProcessID { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }

        [Required]
        public Guid RiskLevelID { get; set; }

        public Guid? ResidualRiskLevelID { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [Required]
        [MaxLength(50)]
        public string Identifier { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Possibility of occurrence and significance of effect are each carried twice, as a plain
        /// integer and as an optional ID.
        /// </summary>
        public int PossibilityOfOccurrence { get; set; }

        public Guid? PossibilityOfOccurrenceID { get; set; }

        public int SignificanceOfEffect { get; set; }

        public Guid? SignificanceOfEffectID { get; set; }

        /// <summary>
        /// A Required string fails on null, empty or whitespace-only text.
        /// </summary>
        [Required]
        public string AssessmentRationale { get; set; }

        [Required]
        public DateTime IdentificationDate { get; set; }

        [Required]
        public string IdentificationReason { get; set; }

        public DateTime? DeactivationDate { get; set; }

        public string DeactivationReason { get; set; }

        /// <summary>
        /// Owners is a virtual ICollection of Owner rather than an IEnumerable like the other
        /// collections in this type. It must be non-null, but it may be empty.
        /// </summary>
        [Required]
        public virtual ICollection<Owner> Owners { get; set; }

        // Related Objectives
        public IEnumerable<UpdateRelatedItem> RelatedObjectives { get; set; }

        // Related Responses
        public IEnumerable<UpdateRelatedItem> RelatedResponses { get; set; }

        // Related Findings
        public IEnumerable<UpdateRelatedItem> RelatedFindings { get; set; }

        /// <summary>
        /// Status and Nature are an untyped int and a string here, not enumerations.
        /// </summary>
        public int Status { get; set; }

        public Guid? AssertionLink { get; set; }

        public string Nature { get; set; }

        public bool IsSignificantRisk { get; set; }
    }
}
