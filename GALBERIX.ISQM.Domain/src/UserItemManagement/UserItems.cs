/*
 * Gathers every dashboard list in one object: components, requirements, objectives, component
 * activities, risks, responses, tests and findings. Each list except components comes with bar
 * graph series covering all its items.
 */
using System;
using System.Collections.Generic;
using GALBERIX.ISQM.Domain.UserItemManagement;

namespace GALBERIX.ISQM.Domain.UserItemManagement
{
    /// <summary>
    /// Object passed to API URL for Object
    /// </summary>    
    public class UserItems
    {
        /// <summary>
        /// Components carry counts rather than graph data.
        /// </summary>
        public IEnumerable<UserComponent> Components { get; set; }

        /// <summary>
        /// The property names match those on the separate response types such as UserRequirements
        /// and UserObjectives, so each section lines up with its stand-alone response.
        /// </summary>
        public IEnumerable<BarGraphSegment> AllRequirementResponseTypeBarGraphData { get; set; }

        public IEnumerable<UserRequirement> Requirements { get; set; }

        public IEnumerable<BarGraphSegment> AllObjectiveRiskAssessmentTypeBarGraphData { get; set; }

        public IEnumerable<BarGraphSegment> AllObjectiveResponseTypeBarGraphData { get; set; }

        public IEnumerable<UserObjective> Objectives { get; set; }

        public IEnumerable<BarGraphSegment> AllComponentActivityRiskAssessmentTypeBarGraphData { get; set; }

        public IEnumerable<BarGraphSegment> AllComponentActivityResponseTypeBarGraphData { get; set; }

        public IEnumerable<UserComponentActivity> ComponentActivities { get; set; }

        public IEnumerable<BarGraphSegment> AllRiskRiskAssessmentTypeBarGraphData { get; set; }

        public IEnumerable<UserRisk> Risks { get; set; }

        public IEnumerable<BarGraphSegment> AllResponseResponseTypeBarGraphData { get; set; }

        public IEnumerable<UserResponse> Responses { get; set; }

        public IEnumerable<BarGraphSegment> AllTestTestStatusBarGraphData { get; set; }

        public IEnumerable<UserTest> Tests { get; set; }

        /// <summary>
        /// Findings are graphed by test status and by finding type.
        /// </summary>
        public IEnumerable<BarGraphSegment> AllFindingTestStatusBarGraphData { get; set; }

        public IEnumerable<BarGraphSegment> AllFindingFindingTypeBarGraphData { get; set; }

        public IEnumerable<UserFinding> Findings { get; set; }

    }
}
