/*
 * Dashboard row for a test: name, description and identifier, status, optional due date, and the
 * related responses and findings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    /// <summary>
    /// Represents a list of Tests for the User Dash Boards
    /// </summary>
    public class UserTest 
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public string Identifier { get; set; }

        public UserTestStatusEnum Status { get; set; }
        /// <summary>
        /// Nullable, so a test may have no due date.
        /// </summary>
        public DateTime? DueDate { get; set; }

        public IEnumerable<RelatedUserResponse> Responses { get; set; }

        public IEnumerable<RelatedUserFinding> Findings { get; set; }
    }
}
