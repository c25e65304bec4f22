using System;
using System.Collections.Generic;
using GALBERIX.ISQM.Domain.UserItemManagement;

namespace GALBERIX.ISQM.Domain.UserItemManagement.APIResponse
{
    /// <summary>
    /// Object passed to API URL for Tests
    /// </summary>    
    public class UserTests
    {
        /// <summary>
        /// The tests part of the UserItems payload, with its test status chart.
        /// </summary>
        public IEnumerable<BarGraphSegment> AllTestTestStatusBarGraphData { get; set; }

        public IEnumerable<UserTest> Tests { get; set; }
    }
}
