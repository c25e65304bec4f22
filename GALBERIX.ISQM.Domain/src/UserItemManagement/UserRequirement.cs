/*
 * Dashboard row for a requirement: name, description and identifier, a bar graph series by
 * response type and the related responses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    /// <summary>
    /// Represents a list of Requirements for the User Dash Boards
    /// </summary>
    public class UserRequirement 
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public string Identifier { get; set; }

        /// <summary>
        /// This series covers only this requirement, and it is graphed by response type only.
        /// </summary>
        public IEnumerable<BarGraphSegment> ResponseTypeBarGraphData { get; set; }

        public IEnumerable<RelatedUserResponse> Responses { get; set; }
    }
}
