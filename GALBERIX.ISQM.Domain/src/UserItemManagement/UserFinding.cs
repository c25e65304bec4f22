/*
 * Dashboard row for a finding: its identity, evaluation, status, an optional remediation status
 * and related responses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    /// <summary>
    /// Represents a list of Findings for the User Dash Boards
    /// </summary>
    public class UserFinding  
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public string Identifier { get; set; }

        public FindingEvaluationEnum Evaluation { get; set; }

        /// <summary>
        /// Nullable, so a finding may have no remediation status.
        /// </summary>
        public UserRemediationStatusEnum? Remediation { get; set; }

        public UserFindingStatusEnum Status { get; set; }

        public IEnumerable<RelatedUserResponse> Responses { get; set; }
    }
}
