using System;
using System.Collections.Generic;
using GALBERIX.ISQM.Domain.UserItemManagement;

namespace GALBERIX.ISQM.Domain.UserItemManagement.APIResponse
{
    /// <summary>
    /// Object passed to API URL for Responses
    /// </summary>    
    public class UserResponses
    {
        /// <summary>
        /// The responses part of the UserItems payload, with its response type chart.
        /// </summary>
        public IEnumerable<BarGraphSegment> AllResponseResponseTypeBarGraphData { get; set; }

        public IEnumerable<UserResponse> Responses { get; set; }
    }
}
