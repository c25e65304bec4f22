/*
 * Dashboard row for a risk: name, description and identifier, its risk level as a label and as an
 * enum, a bar graph series by response type and the related responses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    /// <summary>
    /// Represents a list of Risks for the User Dash Boards
    /// </summary>
    public class UserRisk 
    {
        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public string Identifier { get; set; }

        public string RiskLevelLabel { get; set; }

        public RiskLevelTypeEnum RiskLevelType { get; set; }

        public IEnumerable<BarGraphSegment> ResponseTypeBarGraphData { get; set; }

        public IEnumerable<RelatedUserResponse> Responses { get; set; }
    }
}
