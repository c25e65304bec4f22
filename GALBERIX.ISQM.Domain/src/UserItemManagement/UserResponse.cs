/*
 * Dashboard row for a response with its related tests and findings and its graph series by test
 * status and by finding type. Two counts are worked out from Findings each time they are read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    /// <summary>
    /// Represents a list of Responses for the User Dash Boards
    /// </summary>
    public class UserResponse  
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public string Identifier { get; set; }

        public ResponseTypeEnum ResponseType { get; set; }

        public int FindingsCount
        {
            get
            {
                // Enumerates Findings on every read, so Findings must be set first.
                return Findings.Count();
            }
        }

        public int RemediatedCount
        {
            get
            {
                // Counts only findings whose RemediateFinding is true, so null and false both
                // count as not remediated. For example, flags of true, null and false give 1.
                return Findings.Count(relatedUserFinding => relatedUserFinding.RemediateFinding.HasValue && relatedUserFinding.RemediateFinding.Value);
            }
        }

        public IEnumerable<BarGraphSegment> TestStatusBarGraphData { get; set; }

        public IEnumerable<BarGraphSegment> FindingTypeBarGraphData { get; set; }

        public IEnumerable<RelatedUserTest> Tests { get; set; }

        /// <summary>
        /// Both computed counts above depend on this list.
        /// </summary>
        public IEnumerable<RelatedUserFinding> Findings { get; set; }
    }
}
