/*
 * API response for component activities. It holds bar graph series covering all activities, by
 * risk assessment type and by response type, plus the activities, and each activity also carries
 * its own series.
 */
using System;
using System.Collections.Generic;
using GALBERIX.ISQM.Domain.UserItemManagement;

namespace GALBERIX.ISQM.Domain.UserItemManagement.APIResponse
{
    /// <summary>
    /// Object passed to API URL for Component Activities
    /// </summary>    
    public class UserComponentActivities
    {
        public IEnumerable<BarGraphSegment> AllComponentActivityRiskAssessmentTypeBarGraphData { get; set; }

        public IEnumerable<BarGraphSegment> AllComponentActivityResponseTypeBarGraphData { get; set; }
        
        public IEnumerable<UserComponentActivity> ComponentActivities { get; set; }
    }
}
