/*
 * Export form of a risk. It carries both display text and IDs for possibility of occurrence,
 * significance of effect, risk level and residual risk level, along with owners, rationale,
 * identification and deactivation details, related names, audit fields and a detail-page link.
 */
using System;

namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportRisk
    {
        public Guid ID { get; set; }
        public string Identifier { get; set; }
        public string ComponentActivityName { get; set; }
        public string RelatedObjectiveNames { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PossibilityOfOccurrence { get; set; }
        /// <summary>
        /// The two assessment IDs are nullable, so a risk can be exported without them, while
        /// RiskLevelID and ResidualRiskLevelID are plain Guids and always hold a value.
        /// </summary>
        public Guid? PossibilityOfOccurrenceID { get; set; }
        public string SignificanceOfEffect { get; set; }
        public Guid? SignificanceOfEffectID { get; set; }
        public Guid RiskLevelID { get; set; }
        public string RiskLevel { get; set; }
        public Guid ResidualRiskLevelID { get; set; }
        public string ResidualRiskLevel { get; set; }
        public string Owners { get; set; }
        public string AssessmentRationale { get; set; }
        public string IdentificationDate { get; set; }
        public string IdentificationReason { get; set; }
        public string DeactivationDate { get; set; }
        public string DeactivationReason { get; set; }
        
        /// <summary>
        /// RelatedResponses and RelatedFindings are strings like the other related-name fields,
        /// even though they lack the Names suffix.
        /// </summary>
        public string RelatedResponses { get; set; }
        public string RelatedFindings { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public string LinkToItemDetailPage { get; set; }
    }
}
