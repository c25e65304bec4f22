using System;
using System.Collections.Generic;
using GALBERIX.ISQM.Domain.UserItemManagement;

namespace GALBERIX.ISQM.Domain.UserItemManagement.APIResponse
{
    /// <summary>
    /// Object passed to API URL for Risks
    /// </summary>    
    public class UserRisks
    {
        /// <summary>
        /// The risks part of the UserItems payload, with its risk assessment chart.
        /// </summary>
        public IEnumerable<BarGraphSegment> AllRiskRiskAssessmentTypeBarGraphData { get; set; }

        public IEnumerable<UserRisk> Risks { get; set; }
    }
}
