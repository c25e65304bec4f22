using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Full finding model for reports, including remediation and retest results.
    /// </summary>
    public class FindingData
    {
        /// <summary>
        /// Unique identifier of the finding
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Identifier for finding
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// The name/title of finding
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The description of finding
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The status of the finding
        /// </summary>
        public FindingStatusEnum Status { get; set; }

        /// <summary>
        /// The nature of a finding: Variablity, Error, Informational
        /// </summary>
        public FindingNatureEnum? Nature { get; set; }

        //The evaluation of a finding: Finding or deficiency
        public FindingEvaluationEnum Evaluation { get; set; }

        // Deficiency Type
        public FindingDeficiencyTypeEnum? DeficiencyType { get; set; }

        /// <summary>
        /// Specifies if a remediation is planned.
        /// </summary>
        public bool? RemediateFinding { get; set; }

        /// <summary>
        /// The description of the primary factors (causal factors)
        /// </summary>
        public string PrimaryFactors { get; set; }

        /// <summary>
        /// The description to remediate.
        /// </summary>
        public string RemediationDescription { get; set; }

        /// <summary>
        /// The name of the remediation owner.
        /// </summary>
        public string RemediationOwner { get; set; }

        /// <summary>
        /// Was the remediation plan executed
        /// </summary>
        public bool? RemediationPlanExecuted { get; set; }

        /// <summary>
        /// What changes were made to the remediation plan
        /// </summary>
        public string RemediationPlanChanges { get; set; }

        // Result of Test: Design Effective
        public bool? RemediationTestDesignEffectiveness { get; set; }

        // Result of Test: Operational Effective
        public bool? RemediationTestOperatingEffectiveness { get; set; }

        // Test additional information
        public string RemediationTestAdditionalInformation { get; set; }

        // Comments if test is a failure
        public string RemediationFailureComments { get; set; }

        // Collection of Owners
        public IEnumerable<Owner> Owners { get; set; }

        // Collection of Reviewers
        public IEnumerable<FindingReviewer> Reviewers { get; set; }

        // Collection of Responses
        public IEnumerable<ResponseData> Responses { get; set; }

        // Collection of Processes
        public IEnumerable<ProcessData> Processes { get; set; }

        // Collection of Objectives
        public IEnumerable<ObjectiveData> Objectives { get; set; }

        // Collection of Components
        public IEnumerable<ComponentData> Components { get; set; }

        // Collection of Risks
        public IEnumerable<RiskData> Risks { get; set; }

        // Collection of Tests
        public IEnumerable<TestData> Tests { get; set; }
    }
}
