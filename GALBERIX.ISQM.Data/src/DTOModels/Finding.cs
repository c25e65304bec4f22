/*
 * Holds one finding within an evaluation period. It runs from its identifier and description,
 * through the assessment (status, nature, evaluation, magnitude, contributing factors and
 * deficiency type), to remediation. The remediation part covers the plan, an owner as text,
 * whether the plan was executed, any changes, design and operating effectiveness test results, and
 * failure comments. Owners, remediation files and remediation test files sit in three collections
 * that start empty, so they can be filled without null checks.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class Finding
    {
        public Finding()
        {
            FindingOwners = new HashSet<FindingOwner>();
            RemediationFiles = new HashSet<RemediationFile>();
            RemediationTestFiles = new HashSet<RemediationTestFile>();
        }

        public Guid Id { get; set; }
        public Guid EvaluationPeriodId { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Status { get; set; }
        public int? Nature { get; set; }
        /// <summary>
        /// Evaluation here is a plain int value on the finding, not a link to the Evaluation class.
        /// </summary>
        public int Evaluation { get; set; }
        /// <summary>
        /// Nullable booleans like this one stay null until they are set, which is different from an
        /// explicit false.
        /// </summary>
        public bool? RemediateFinding { get; set; }
        public string Magnitude { get; set; }
        public string OtherFactors { get; set; }
        public string CompensatingResponses { get; set; }
        public string OtherInformation { get; set; }
        public int? DeficiencyType { get; set; }
        public string PrimaryFactors { get; set; }
        public string SecondaryFactors { get; set; }
        public string RelevantInformation { get; set; }
        public string DiscreteObservations { get; set; }
        public string RemediationDescription { get; set; }
        /// <summary>
        /// RemediationOwner is free text and separate from the FindingOwners rows, which hold user
        /// ids.
        /// </summary>
        public string RemediationOwner { get; set; }
        public bool? RemediationPlanExecuted { get; set; }
        public string RemediationPlanChanges { get; set; }
        public bool? RemediationTestDesignEffectiveness { get; set; }
        public bool? RemediationTestOperatingEffectiveness { get; set; }
        public string RemediationTestAdditionalInformation { get; set; }
        public string RemediationFailureComments { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }

        public virtual ICollection<FindingOwner> FindingOwners { get; set; }
        public virtual ICollection<RemediationFile> RemediationFiles { get; set; }
        public virtual ICollection<RemediationTestFile> RemediationTestFiles { get; set; }
    }
}
