/*
 * Input to create a test within an evaluation period, optionally tied to a response or a
 * remediation. It carries dates, status, effectiveness results, a finding link, reviewers, testers
 * and related findings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Create
{
    public class NewTest
    {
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

        /// <summary>
        /// Starts as false unless a value is supplied.
        /// </summary>
        [Required]
        public bool SelfMonitored { get; set; } = false;

        [Required]
        public TestStatusEnum Status { get; set; }

        /// <summary>
        /// Nullable bools allow three states each: true, false or unset.
        /// </summary>
        public bool? DesignEffectiveness { get; set; }
        public bool? OperatingEffectiveness { get; set; }
        public bool? Conclusion { get; set; }

        public string AdditionalInformation { get; set; }

        public Guid? FindingID { get; set; }

        /// <summary>
        /// Reviewers and testers reuse NewUser, so each entry carries its own primary flag.
        /// </summary>
        public IEnumerable<NewUser> Reviewers { get; set; }
        public IEnumerable<NewUser> Testers { get; set; }

        public IEnumerable<NewRelatedItem> RelatedFindings { get; set; }
    }
}
