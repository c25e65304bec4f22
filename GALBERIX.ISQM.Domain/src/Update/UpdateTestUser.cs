using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Domain.Update
{
    /// <summary>
    /// Reviewer or tester entry on a test update, with approval state.
    /// </summary>
    public class UpdateTestUser
    {
        // The user identifier.
        [Required]
        public Guid UserID { get; set; }

        // Flag indicating users role.
        public bool IsPrimary { get; set; }

        // Indicates whether test has been approved or not
        public bool? Approved { get; set; }

        // Test approval date
        public DateTime? ApprovedDate { get; set; }
    }
}
