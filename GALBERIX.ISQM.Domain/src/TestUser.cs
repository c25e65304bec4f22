using System;

namespace GALBERIX.ISQM.Domain
{
    /// <summary>
    /// Represents a user who has a role on a Test, and is inteded to be used in lists of users
    /// </summary>
    public class TestUser
    {
        /// <summary>
        /// Only UserID is required. The other fields may be empty when only the identity is known.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public Guid UserID { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public Roles? Role { get; set; }
        /// <summary>
        /// Null approval means no decision has been made, which is different from false.
        /// </summary>
        public bool? Approved { get; set; }

        public DateTime? ApprovedDate { get; set; }
    }
}
