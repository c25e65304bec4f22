/*
 * API response for findings: bar graph series covering all findings by test status and by finding
 * type, plus the findings.
 */
using System;
using System.Collections.Generic;
using GALBERIX.ISQM.Domain.UserItemManagement;

namespace GALBERIX.ISQM.Domain.UserItemManagement.APIResponse
{
    /// <summary>
    /// Object passed to API URL for Findings
    /// </summary>    
    public class UserFindings
    {
        public IEnumerable<BarGraphSegment> AllFindingTestStatusBarGraphData { get; set; }

        public IEnumerable<BarGraphSegment> AllFindingFindingTypeBarGraphData { get; set; }

        public IEnumerable<UserFinding> Findings { get; set; }
    }
}
