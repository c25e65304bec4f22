using System;
using System.Collections.Generic;
using GALBERIX.ISQM.Domain.UserItemManagement;

namespace GALBERIX.ISQM.Domain.UserItemManagement.APIResponse
{
    /// <summary>
    /// Object passed to API URL for Requirements
    /// </summary>    
    public class UserRequirements
    {
        /// <summary>
        /// The requirements part of the UserItems payload: chart data for response types only.
        /// </summary>
        public IEnumerable<BarGraphSegment> AllRequirementResponseTypeBarGraphData { get; set; }

        public IEnumerable<UserRequirement> Requirements { get; set; }
    }
}
