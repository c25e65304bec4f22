/*
 * Describes a finding in an evaluation period, optionally raised from a test: identifier of at
 * most 50 characters and name of at most 200, status, nature, evaluation and deficiency type,
 * free-text assessment fields, remediation plan and test results, owners, reviewers and links to
 * objectives, responses, risks, components and tests.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class Finding : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        /// <summary>
        /// Nullable, so a finding need not come from a test.
        /// </summary>
        public Guid? TestID { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }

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
        /// Nullable bools here are three-state: null means no answer recorded, which is distinct
        /// from false.
        /// </summary>
        public bool? RemediateFinding { get; set; }

        public string Magnitude { get; set; }

        public string OtherFactors { get; set; }

        public string CompensatingResponses { get; set; }

        public string OtherInformation { get; set; }

        public FindingDeficiencyTypeEnum? DeficiencyType { get; set; }

        public string PrimaryFactors { get; set; }

        public string SecondaryFactors { get; set; }

        public string RelevantInformation { get; set; }

        public string DiscreteObservations { get; set; }

        public string RemediationDescription { get; set; }

        public string RemediationOwner { get; set; }

        public bool? RemediationPlanExecuted { get; set; }

        public string RemediationPlanChanges { get; set; }

        public bool? RemediationTestDesignEffectiveness { get; set; }

        public bool? RemediationTestOperatingEffectiveness { get; set; }

        public string RemediationTestAdditionalInformation { get; set; }

        public string RemediationFailureComments { get; set; }

        /// <summary>
        /// Owners has no Required attribute here, unlike on Component, Objective, Process,
        /// Requirement, Response and Risk.
        /// </summary>
        public IEnumerable<Owner> Owners { get; set; }

        public IEnumerable<FindingReviewer> Reviewers { get; set; }

        /// <summary>
        /// RelatedFindingItem adds a list of user ids to each link.
        /// </summary>
        public IEnumerable<RelatedFindingItem> RelatedObjectives { get; set; }

        public IEnumerable<RelatedFindingItem> RelatedResponses { get; set; }

        public IEnumerable<RelatedFindingItem> RelatedRisks { get; set; }

        public IEnumerable<RelatedFindingItem> RelatedComponents { get; set; }

        /// <summary>
        /// RelatedTests is a list while RelatedTest holds one link; both exist side by side and
        /// nothing here ties either to TestID.
        /// </summary>
        public IEnumerable<RelatedFindingItem> RelatedTests { get; set; }

        public RelatedFindingItem RelatedTest { get; set; }
    }
}
