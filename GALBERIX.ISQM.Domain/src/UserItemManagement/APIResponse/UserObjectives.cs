/*
 * API response for objectives: bar graph series covering all objectives by risk assessment type
 * and by response type, plus the objectives.
 */
using System;
using System.Collections.Generic;
using GALBERIX.ISQM.Domain.UserItemManagement;

namespace GALBERIX.ISQM.Domain.UserItemManagement.APIResponse
{
    /// <summary>
    /// Object passed to API URL for Objectives
    /// </summary>    
    public class UserObjectives
    {
        public IEnumerable<BarGraphSegment> AllObjectiveRiskAssessmentTypeBarGraphData { get; set; }

        public IEnumerable<BarGraphSegment> AllObjectiveResponseTypeBarGraphData { get; set; }

        public IEnumerable<UserObjective> Objectives { get; set; }
    }
}
