/*
 * Holds one risk of an evaluation period: its levels, occurrence and effect ratings, assessment,
 * identification and deactivation details, audit fields and owners. It refers to RiskLevel twice:
 * a required current level and an optional residual level, each with its own id property.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class Risk
    {
        public Risk()
        {
            // Starts as an empty set so owners can be added to a new Risk without a null check; a
            // HashSet keeps any one RiskOwner instance only once.
            RiskOwners = new HashSet<RiskOwner>();
        }

        public Guid Id { get; set; }
        public Guid EvaluationPeriodId { get; set; }
        public Guid RiskLevelId { get; set; }
        /// <summary>
        /// Nullable, unlike RiskLevelId, so a risk can be saved before a residual level is chosen.
        /// </summary>
        public Guid? ResidualRiskLevelId { get; set; }
        public Guid? PossibilityOfOccurrenceId { get; set; }
        public Guid? SignificanceOfEffectId { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Description { get; set; }
        public int PossibilityOfOccurrence { get; set; }
        public int SignificanceOfEffect { get; set; }
        public string AssessmentRationale { get; set; }
        public DateTime IdentificationDate { get; set; }
        public string IdentificationReason { get; set; }
        public DateTime? DeactivationDate { get; set; }
        public string DeactivationReason { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }
        public int Status { get; set; }
        public Guid? AssertionLink { get; set; }
        public string Nature { get; set; }
        public bool IsSignificantRisk { get; set; }

        /// <summary>
        /// Both navigations target RiskLevel, so RiskLevel keeps two separate inverse collections
        /// rather than one.
        /// </summary>
        public virtual RiskLevel ResidualRiskLevel { get; set; }
        public virtual RiskLevel RiskLevel { get; set; }
        public virtual ICollection<RiskOwner> RiskOwners { get; set; }
    }
}
