/*
 * Carries the editable fields of a test, validated by data annotations. Identifier may hold at
 * most 50 characters and Name at most 200. The test may be linked to a response, a remediation and
 * a finding, and each of these links is optional. All four dates may be left null. Effectiveness
 * and conclusion results are nullable booleans, so null can stand apart from false. Reviewers and
 * testers come as UpdateTestUser entries, which carry approval state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    public class UpdateTest : BaseMetadata
    {
        [Required]
        public Guid ID { get; set; }

        /// <summary>
        /// ResponseID and RemediationID are both nullable, so a test can be saved with neither,
        /// either or both links set.
        /// </summary>
        public Guid? ResponseID { get; set; }

        public Guid? RemediationID { get; set; }

        [Required]
        public Guid EvaluationPeriodID { get; set; }

        [Required]
        [MaxLength(50)]
        public string Identifier { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? DueDate { get; set; }

        public DateTime? CompletedDate { get; set; }

        public DateTime? ClosedDate { get; set; }

        [Required]
        public bool SelfMonitored { get; set; }

        /// <summary>
        /// Status takes a TestStatusEnum value and has no tie in this type to the completed or
        /// closed dates.
        /// </summary>
        [Required]
        public TestStatusEnum Status { get; set; }

        // Test design effectiveness
        public bool? DesignEffectiveness { get; set; }

        // Test operational effectiveness
        public bool? OperatingEffectiveness { get; set; }

        // Test conclusion
        public bool? Conclusion { get; set; }

        // Test additional information
        public string AdditionalInformation { get; set; }

        // Finding to which the test is associated with.
        public Guid? FindingID { get; set; }

        // Collection of Reviewers to Add
        public IEnumerable<UpdateTestUser> Reviewers { get; set; }

        // Collection of Testers to Add
        public IEnumerable<UpdateTestUser> Testers { get; set; }

        // Related Findings
        public IEnumerable<UpdateRelatedItem> RelatedFindings { get; set; }
    }
}
