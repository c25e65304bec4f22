/*
 * Input for creating a finding in an evaluation period, optionally tied to a test. The required
 * fields are the period, an identifier of up to 50 characters, a name of up to 200, a status and
 * an evaluation. The remaining fields are optional text, nullable enums and nullable booleans
 * covering the deficiency analysis and remediation. The collections link owners, reviewers, and
 * related objectives, responses, risks, components and tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewFinding
    {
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

        /// <summary>
        /// Unlike Status and Evaluation, Nature is nullable and can be left unset.
        /// </summary>
        public FindingNatureEnum? Nature { get; set; }

        [Required]
        public FindingEvaluationEnum Evaluation { get; set; }

        /// <summary>
        /// This nullable boolean and those below tell an unanswered question (null) apart from an
        /// explicit no (false).
        /// </summary>
        public bool? RemediateFinding { get; set; }

        public string Magnitude { get; set; }
        public string OtherFactors { get; set; }
        public string CompensatingResponses { get; set; }
        public string OtherInformation { get; set; }

        /// <summary>
        /// Nullable, so the deficiency type can stay unset, for example while the finding is not
        /// classed as a deficiency.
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

        public bool? RemediationTestDesignEffectiveness { get; set; }
        public bool? RemediationTestOperatingEffectiveness { get; set; }
        public string RemediationTestAdditionalInformation { get; set; }

        /// <summary>
        /// No collection is required, and each may be null or empty.
        /// </summary>
        public IEnumerable<NewOwner> Owners { get; set; }
        public IEnumerable<NewFindingReviewer> Reviewers { get; set; }
        public IEnumerable<NewRelatedItem> RelatedObjectives { get; set; }
        public IEnumerable<NewRelatedItem> RelatedResponses { get; set; }
        public IEnumerable<NewRelatedItem> RelatedRisks { get; set; }
        public IEnumerable<NewRelatedItem> RelatedComponents { get; set; }
        public IEnumerable<NewRelatedItem> RelatedTests { get; set; }
    }
}
