/*
 * Describes one test in an evaluation period: its identifier and name, optional links to a
 * response, remediation and finding, schedule and completion dates, status, effectiveness results,
 * and the users and items tied to it. The validation attributes cap Identifier at 50 characters
 * and Name at 200.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain
{
    public class Test : BaseMetadata 
    {
        [Required]
        public Guid ID { get; set; }
        /// <summary>
        /// Both links are nullable, so a test does not need a response or a remediation.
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

        /// <summary>
        /// A bool always meets Required because it can't be null, and it defaults to false.
        /// </summary>
        [Required]
        public bool SelfMonitored { get; set; }

        [Required]
        public TestStatusEnum Status { get; set; }

        /// <summary>
        /// These nullable booleans keep three states apart: null, true and false.
        /// </summary>
        public bool? DesignEffectiveness { get; set; }

        public bool? OperatingEffectiveness { get; set; }

        public bool? Conclusion { get; set; }

        public string AdditionalInformation { get; set; }

        public Guid? FindingID { get; set; }

        #region related items

        /// <summary>
        /// Reviewers and testers use the same TestUser type and differ only by which property holds
        /// them.
        /// </summary>
        public IEnumerable<TestUser> Reviewers { get; set; }

        public IEnumerable<TestUser> Testers { get; set; }

        public RelatedItem RelatedResponse { get; set; }

        public IEnumerable<RelatedFinding> RelatedFindings { get; set; }

        #endregion related items
    }
}
