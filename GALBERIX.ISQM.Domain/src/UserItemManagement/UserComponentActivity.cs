/*
 * Dashboard row for a component activity: name, description and identifier, bar graph series by
 * risk assessment type and by response type, and the related risks and responses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    /// <summary>
    /// Represents a list of Component Activities for the User Dash Boards
    /// </summary>
    public class UserComponentActivity  
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public string Identifier { get; set; }

        /// <summary>
        /// This series covers only this activity; UserComponentActivities holds the series covering
        /// all activities.
        /// </summary>
        public IEnumerable<BarGraphSegment> RiskAssessmentTypeBarGraphData { get; set; }

        public IEnumerable<BarGraphSegment> ResponseTypeBarGraphData { get; set; }

        public IEnumerable<RelatedUserRisk> Risks { get; set; }

        public IEnumerable<RelatedUserResponse> Responses { get; set; }
    }
}
