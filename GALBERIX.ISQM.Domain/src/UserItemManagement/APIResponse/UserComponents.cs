using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.UserItemManagement.APIResponse
{
    /// <summary>
    /// Object passed to API URL for Components
    /// </summary>    
    public class UserComponents
    {
        /// <summary>
        /// The components part of the UserItems payload. It has no chart data.
        /// </summary>
        public IEnumerable<UserComponent> Components { get; set; }
    }
}
