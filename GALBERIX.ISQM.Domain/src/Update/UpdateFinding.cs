/*
 * Update payload for a finding in an evaluation period, optionally tied to a test. It holds
 * identity, status and evaluation, nature and deficiency type, free-text assessment fields, a
 * remediation plan with its test results, and lists of owners, reviewers and related items.
 * UpdateFindingReviewer, defined alongside it, carries one reviewer's approval for a finding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    /// <summary>
    /// Database Table Model for Finding
    /// </summary>
    public class UpdateFinding : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        /// <summary>
        /// Nullable, so a finding can exist without a test.
        /// </summary>
        public Guid? TestID { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }
        /// <summary>
        /// The limits of 50 and 200 characters match those on Test.
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string Identifier { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }


        public string Description { get; set; }

        [Required]
        public FindingStatusEnum Status { get; set; }

        public FindingNatureEnum? Nature { get; set; }
        
        [Required]
        public FindingEvaluationEnum Evaluation { get; set; }

        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        public bool? RemediateFinding { get; set; }

        public string Magnitude { get; set; }

        public string OtherFactors { get; set; }

        public string CompensatingResponses { get; set; }

        public string OtherInformation { get; set; }

        /// <summary>
        /// Optional, and null leaves the deficiency type unset.
        /// </summary>
        public FindingDeficiencyTypeEnum? DeficiencyType { get; set; }

        public string PrimaryFactors { get; set; }

        public string SecondaryFactors { get; set; }

        public string RelevantInformation { get; set; }

        public string DiscreteObservations { get; set; }

        public string RemediationDescription { get; set; }

        public string RemediationOwner { get; set; }

        public bool? RemediationPlanExecuted { get; set; }

        public string RemediationPlanChanges { get; set; }

        /// <summary>
        /// Each of these can be null, true or false.
        /// </summary>
        public bool? RemediationTestDesignEffectiveness { get; set; }

        public bool? RemediationTestOperatingEffectiveness { get; set; }

        public string RemediationTestAdditionalInformation { get; set; }

        public string RemediationFailureComments { get; set; }

        #region related items
        
        /// <summary>
        /// Owners use the Owner type here, while UpdateComponent uses UpdateOwner.
        /// </summary>
        public IEnumerable<Owner> Owners { get; set; }
        public IEnumerable<UpdateFindingReviewer> Reviewers { get; set; }
        
        /// <summary>
        /// All five related lists share the RelatedFindingItem type and differ only by which
        /// property holds them.
        /// </summary>
        public IEnumerable<RelatedFindingItem> RelatedObjectives { get; set; }
        public IEnumerable<RelatedFindingItem> RelatedResponses { get; set; }
        public IEnumerable<RelatedFindingItem> RelatedRisks { get; set; }
        public IEnumerable<RelatedFindingItem> RelatedComponents { get; set; }
        public IEnumerable<RelatedFindingItem> RelatedTests { get; set; }
        #endregion related items
       
    }
    /// <summary>
    /// One reviewer on a finding, with no inherited metadata.
    /// </summary>
    public class UpdateFindingReviewer
    {
        /// <summary>
        /// The ID is nullable, while FindingId and UserId are required.
        /// </summary>
        public Guid? Id { get; set; }

        [Required]
        public Guid FindingId { get; set; }
        
        [Required]
        public Guid UserId { get; set; }

        [Required]
        public string DisplayName { get; set; }

        [Required]
        public bool Approved { get; set; }
    }
}
